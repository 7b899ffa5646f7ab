// Stand-in for the maker's activation web service: answers the SOAP call registerUnit of
// the client class Activation and records each serial number that it registers.
// Usage: ActivationService.exe http://127.0.0.1:PORT/ [FILE]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ActivationService
{
    class Program
    {
        const string ServiceNamespace = "http://activation.example/";

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string serialNumber = ReadSerialNumber(context.Request);
                if (serialNumber == null)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }
                Console.WriteLine("registered " + serialNumber);
                if (args.Length > 1)
                {
                    File.AppendAllText(args[1], serialNumber + Environment.NewLine);
                }
                byte[] answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                    + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<registerUnitResponse xmlns=\"" + ServiceNamespace + "\" /></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.Close(answer, false);
            }
        }

        // The serial number of a registerUnit call, or null for any other request.
        static string ReadSerialNumber(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST" || request.Headers["SOAPAction"] != "\"" + ServiceNamespace + "registerUnit\"")
            {
                return null;
            }
            XmlDocument envelope = new XmlDocument();
            try
            {
                envelope.Load(request.InputStream);
            }
            catch (XmlException)
            {
                return null;
            }
            XmlNamespaceManager names = new XmlNamespaceManager(envelope.NameTable);
            names.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            names.AddNamespace("a", ServiceNamespace);
            XmlNode serialNumber = envelope.SelectSingleNode("/soap:Envelope/soap:Body/a:registerUnit/a:serialNumber", names);
            return serialNumber == null ? null : serialNumber.InnerText;
        }
    }
}
