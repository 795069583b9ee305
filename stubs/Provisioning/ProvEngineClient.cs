// Stand-in for the MPF client (PROVCLIENTLib) and its engine, which commands other machines through its providers
// and is not rebuilt: it runs no providers. A request that executes a procedure is answered with the data that
// it hands to that procedure (the children of its executeData); any other request fails with the engine's error
// response as the exception's message.
using System.Runtime.InteropServices;
using System.Xml;

namespace PROVCLIENTLib
{
    public interface ProvEngineClient
    {
        string SubmitRequest(string bstrRequest, string bstrNamespace, string bstrProcedure);

        string SubmitTrustedRequest(string bstrRequest);
    }

    public class ProvEngineClientClass : ProvEngineClient
    {
        public string SubmitRequest(string bstrRequest, string bstrNamespace, string bstrProcedure)
        {
            return Submit(bstrRequest);
        }

        public string SubmitTrustedRequest(string bstrRequest)
        {
            return Submit(bstrRequest);
        }

        private static string Submit(string requestXml)
        {
            XmlDocument request = new XmlDocument();
            request.XmlResolver = null;
            try
            {
                request.LoadXml(requestXml);
            }
            catch (XmlException e)
            {
                throw Failure("The request is not valid XML: " + e.Message);
            }

            XmlElement execute = (XmlElement)request.SelectSingleNode("/*[local-name()='request']/*[local-name()='procedure']/*[local-name()='execute']");
            if (execute == null || execute.GetAttribute("procedure").Length == 0)
            {
                throw Failure("The request names no procedure to execute.");
            }

            XmlDocument response = new XmlDocument();
            XmlNode data = response.AppendChild(response.CreateElement("response")).AppendChild(response.CreateElement("data"));
            XmlNode executeData = execute.SelectSingleNode("*[local-name()='executeData']");
            if (executeData != null)
            {
                foreach (XmlNode child in executeData.ChildNodes)
                {
                    data.AppendChild(response.ImportNode(child, true));
                }
            }
            return response.OuterXml;
        }

        private static COMException Failure(string description)
        {
            XmlDocument response = new XmlDocument();
            XmlElement errorContext = response.CreateElement("errorContext");
            errorContext.SetAttribute("description", description);
            response.AppendChild(response.CreateElement("response")).AppendChild(errorContext);
            return new COMException(response.OuterXml);
        }
    }
}
