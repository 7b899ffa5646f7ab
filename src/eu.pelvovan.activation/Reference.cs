namespace activation.eu.pelvovan.activation
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.312")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Web.Services.WebServiceBinding(Name = "ActivationSoap", Namespace = "http://activation.example/")]
    public partial class Activation : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public Activation()
        {
            string urlSetting = System.Configuration.ConfigurationManager.AppSettings["activation.eu.pelvovan.activation.Activation"];
            if ((urlSetting != null))
            {
                this.Url = urlSetting;
            }
            else
            {
                this.Url = "https://activation.example/Activation.asmx";
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethod("http://activation.example/registerUnit", RequestNamespace = "http://activation.example/", ResponseNamespace = "http://activation.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void registerUnit(string serialNumber)
        {
            this.Invoke("registerUnit", new object[] { serialNumber });
        }
    }
}
