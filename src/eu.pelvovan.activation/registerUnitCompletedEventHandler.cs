namespace activation.eu.pelvovan.activation
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.312")]
    public delegate void registerUnitCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
