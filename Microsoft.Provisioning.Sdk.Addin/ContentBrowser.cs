using System;
using System.Windows.Forms;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Shows the content selected in the procedure browser, rendered as HTML by the PrettyHtmlGenerator.
    /// </summary>
    public class ContentBrowser : UserControl
    {
        /// <summary>
        /// The file, beside the add-in, that the content is rendered to.
        /// </summary>
        private const string ContentFileName = "ContentBrowser.htm";

        /// <summary>
        /// The browser that shows the rendered content.
        /// </summary>
        private System.Windows.Forms.WebBrowser contentBrowser;

        /// <summary>
        /// The content shown.
        /// </summary>
        private string procedureContent = string.Empty;

        /// <summary>
        /// Loads the XSLT that renders the content, once.
        /// </summary>
        static ContentBrowser()
        {
            // The static constructor runs once, before the first ContentBrowser is created, so the
            // XSLT is loaded before any content is rendered.
            PrettyHtmlGenerator.InitHtmlDisplay();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentBrowser"/> class.
        /// </summary>
        public ContentBrowser()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the content (Xml) that the browser shows.
        /// </summary>
        public string ProcedureContent
        {
            get
            {
                return this.procedureContent;
            }

            set
            {
                this.procedureContent = value;
                // Every instance renders to the same file name, so a later set overwrites what an
                // earlier one wrote.
                string contentFile = PrettyHtmlGenerator.GetAppRelativeFile(ContentFileName);
                PrettyHtmlGenerator.RenderToFile(contentFile, this.procedureContent);
                // Navigation happens only after the file is written, so the browser loads the new
                // rendering.
                this.contentBrowser.Navigate(new Uri(contentFile));
            }
        }

        /// <summary>
        /// Clears the content shown.
        /// </summary>
        internal void ClearContent()
        {
            // The rendered file is left as it is; only the browser is sent to a blank page.
            this.procedureContent = string.Empty;
            this.contentBrowser.Navigate("about:blank");
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.contentBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();

            // contentBrowser
            this.contentBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentBrowser.Location = new System.Drawing.Point(0, 0);
            this.contentBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.contentBrowser.Name = "contentBrowser";
            this.contentBrowser.Size = new System.Drawing.Size(250, 250);
            this.contentBrowser.TabIndex = 0;

            // ContentBrowser
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.contentBrowser);
            this.Name = "ContentBrowser";
            this.Size = new System.Drawing.Size(250, 250);
            this.ResumeLayout(false);
        }
    }
}
