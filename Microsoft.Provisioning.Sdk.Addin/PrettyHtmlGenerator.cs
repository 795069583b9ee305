using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.Provisioning.Sdk.Addin.Properties;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Generate the pretty HTML used in the Provisioning Task Pane
    /// </summary>
    public sealed class PrettyHtmlGenerator
    {
        /// <summary>
        /// compiled XSL transform object
        /// </summary>
        private static XslCompiledTransform compiledTransform = new XslCompiledTransform();

        /// <summary>
        /// Prevents a default instance of the <see cref="PrettyHtmlGenerator"/> class from being created.
        /// </summary>
        private PrettyHtmlGenerator()
        {
        }

        /// <summary>
        /// Gets the app relative file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>Path to the file</returns>
        public static string GetAppRelativeFile(string file)
        {
            // Resolves against the folder holding this assembly, not the process working
            // directory.
            string addinPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string filePath = Path.Combine(addinPath, file);

            return filePath;
        }

        /// <summary>
        /// Initializes the html support
        /// </summary>
        public static void InitHtmlDisplay()
        {
            try
            {
                const bool EnableDocumentFunction = false;
                const bool EnableScript = true;
                StringReader prettyPrintStream = new StringReader(Resources.defaults);
                XmlReader prettyPrintXmlReader = XmlReader.Create(prettyPrintStream);
                XsltSettings newXsltSettings = new XsltSettings(EnableDocumentFunction, EnableScript);
                compiledTransform.Load(prettyPrintXmlReader, newXsltSettings, new XmlUrlResolver());
            }
            catch (Exception)
            {
                // A failed load leaves the transform null, so RenderToFile silently does nothing
                // instead of throwing on every call.
                compiledTransform = null;
            }
        }

        /// <summary>
        /// Renders to file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="displayXml">The display XML.</param>
        public static void RenderToFile(string file, string displayXml)
        {
            if (compiledTransform == null)
            {
                return;
            }

            XmlDocument rawXml = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by
            // displayXml.
            rawXml.XmlResolver = null;
            if (null != displayXml && displayXml.Length > 0)
            {
                // Malformed displayXml throws here, before the output file is opened, so an
                // existing file is left untouched.
                rawXml.LoadXml(displayXml);
            }
            else
            {
                // A null or empty input still gets a root element, so the stylesheet always has a
                // document to transform.
                rawXml.LoadXml("<empty />");
            }

            // FileMode.Create truncates any existing file before the transform runs, so an
            // exception during Transform leaves an empty or partial file.
            FileStream htmlOutputStream = new FileStream(file, FileMode.Create);
            try
            {
                compiledTransform.Transform(rawXml, null, htmlOutputStream);
            }
            finally
            {
                htmlOutputStream.Close();
                htmlOutputStream = null;
            }
        }
    }
}
