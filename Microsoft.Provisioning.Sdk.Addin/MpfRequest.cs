/*
 * Wraps the provisioning engine's COM client so callers can build request documents and send them.
 * Each MpfRequest creates one client in its constructor and reuses it for every submission.
 * SubmitRequest clears RequestFailed and ErrorString, sends the request XML, and returns the
 * parsed reply. When the engine call throws, the exception message is parsed as an XML error
 * response, and its description is kept in ErrorString. Callers therefore check RequestFailed
 * after each call instead of relying only on exceptions.
 */
using Microsoft.Provisioning.Sdk.Addin.Properties;
using System;
using System.Text;
using System.Xml;
using System.Globalization;

namespace Microsoft.Provisioning.Sdk.Addin
{
	public class MpfRequest
	{
		#region private variables
        /// <summary>
        /// Created once in the constructor and shared by every SubmitRequest call on this instance.
        /// </summary>
        private PROVCLIENTLib.ProvEngineClient mpfClient;
		private bool requestFailed;
		private string mpfErrorString;
		#endregion

		#region public methods and properties
        /*
         * Constructor
         */
        public MpfRequest()
        {
            mpfErrorString = "";

            try
            {
                mpfClient = new PROVCLIENTLib.ProvEngineClientClass();
            }
            catch (Exception e)
            {
                // Only the message of the creation failure is carried into ClientException; the
                // original exception is not attached.
                throw new ClientException(e.Message);
            }
        }


        /*
         * properties
         */
		public bool RequestFailed
		{
			get{ return requestFailed; }
		}
      
		public string ErrorString
		{
			get{ return mpfErrorString; }
		}

        /// <summary>
        /// The before element merges data into executeData ahead of the procedure, and the after
        /// element inserts executeData back into data. Both names are inserted without escaping, so
        /// a quote or an ampersand in either one makes LoadXml throw XmlException.
        /// </summary>
        public XmlDocument BuildBaseRequest(string namespaceToCall, string procedureToCall)
        {
			StringBuilder sbRequestString= new StringBuilder(400);
			
			sbRequestString.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sbRequestString.Append("<request><data/><procedure>");
			sbRequestString.AppendFormat("<execute namespace=\"{0}\" procedure=\"{1}\">", namespaceToCall, procedureToCall);
			sbRequestString.Append("<before source=\"data\" destination=\"executeData\" mode=\"merge\"/>");

			sbRequestString.Append("<after source=\"executeData\" destination=\"data\" mode=\"insert\"/>");

			sbRequestString.Append("</execute></procedure></request>");

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sbRequestString.ToString());
			
            return doc;
        }

        /// <summary>
        /// Sends a request to the engine and returns the result.
        /// </summary>
        public XmlDocument SubmitRequest(XmlDocument requestXml, bool sendTrusted)
        {
            String sReturn = "";
            XmlDocument xmlResponse = new XmlDocument();
            xmlResponse.XmlResolver = null;
            // Clearing the state first makes RequestFailed and ErrorString describe only the
            // current call.
            requestFailed = false;
            mpfErrorString = "";

            try
            {
                //if the person has asked to send a trusted request then send it
                if (sendTrusted)
                {
                    // The trusted path sends only the XML and reads no attributes, so the document
                    // does not need an execute element here.
                    sReturn = mpfClient.SubmitTrustedRequest(requestXml.InnerXml);
                }
                else
                {
                    //this is the default
                    String sNameSpace = "";
                    String sProcedure = "";
                    // The default path needs /request/procedure/execute with both attributes; if
                    // any is missing, the resulting NullReferenceException reaches the catch and,
                    // since its message is not XML, ends as ClientUnknownException.
                    XmlElement executeElement = (XmlElement)requestXml.SelectSingleNode("/request/procedure/execute");
                    sNameSpace = executeElement.Attributes["namespace"].InnerText.ToString(CultureInfo.CurrentUICulture);
                    sProcedure = executeElement.Attributes["procedure"].InnerText.ToString(CultureInfo.CurrentUICulture);

                    sReturn = mpfClient.SubmitRequest(requestXml.InnerXml, sNameSpace, sProcedure);
                }    

                if (sReturn.Length > 0)
                {
                    xmlResponse.LoadXml(sReturn);
                }
                else
                {
                    // An empty reply is reported as ClientUnknownException, which the catch below
                    // rethrows unchanged.
                    throw new ClientUnknownException(Resources.RequestNoDataReturned);
                }

                return xmlResponse;
            }
            catch (Exception e1)
            {

                requestFailed = true;
                if (e1 is ClientUnknownException)
                {
                    throw;
                }

                try
                {
                    // The message of the engine's exception is treated as an XML error response; a
                    // message "<response><errorContext description=\"Bad input\"/></response>"
                    // sets ErrorString to "Bad input" and is returned as the response.
                    if (e1.Message.Length > 0)
                    {
                        xmlResponse.LoadXml(e1.Message);
                    }
                    else
                    {
                        //still didn't get a valid message what's next?
                        throw new ClientUnknownException(Resources.RequestUnknownError, e1);
                    }

                    XmlElement elReqError = (XmlElement)xmlResponse.SelectSingleNode("/response/errorContext");
                    mpfErrorString = elReqError.Attributes["description"].InnerText.ToString(CultureInfo.CurrentUICulture);

                    return xmlResponse;

                }
                catch
                {
                    throw new ClientUnknownException(Resources.RequestUnknownError, e1);
                }
                

            }
        }
        #endregion
	}
}
