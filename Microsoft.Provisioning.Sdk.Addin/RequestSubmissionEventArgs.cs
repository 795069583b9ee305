/*
 * Carries a request XML document and its submission mode to event handlers; both values are fixed
 * at construction and exposed read-only.
 */
using System;
using System.Xml;

namespace Microsoft.Provisioning.Sdk.Addin
{
    public class RequestSubmissionEventArgs : EventArgs
    {
        private XmlDocument requestDocument;
        private RequestSubmissionMode submissionMode;

        /// <summary>
        /// Leaves RequestDocument null and SubmissionMode at the enum's default value.
        /// </summary>
        public RequestSubmissionEventArgs()
            : base()
        {
 
        }

        public RequestSubmissionEventArgs(XmlDocument requestDocument, RequestSubmissionMode submissionMode)
            : base()
        {
            this.requestDocument = requestDocument;
            this.submissionMode = submissionMode;
        }

        public XmlDocument RequestDocument
        {
            get { return this.requestDocument; }
        }

        public RequestSubmissionMode SubmissionMode
        {
            get { return this.submissionMode; }
        }
    }
}
