/*
 * Shows a fixed-size dialog where the user fills in a named procedure's parameters in a
 * ParameterGrid and then runs that procedure. Callers set Schema, NamespaceName and ProcedureName
 * before showing the form, and the two name setters also rebuild the heading label. Pressing OK
 * turns the grid's XML into an executeData fragment and wraps it in a request envelope. It then
 * submits the request through a new MpfRequest as a trusted request, raising MpsRequestSubmitted
 * before the call and MpsResponseRecieved with the engine's reply.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Provisioning.Sdk.Addin.Properties;
using System.Globalization;

namespace Microsoft.Provisioning.Sdk.Addin
{
    public class ExecuteProcedureForm : Form
    {
        #region Declarations
        /// <summary>
        /// Format pattern for the heading label: {0} receives the namespace name and {1} the
        /// procedure name, both supplied by the name setters below.
        /// </summary>
        private const string LabelText = "The named procedure <[{0}]::[{1}]> requires the following parmeters:";
        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private Label label1;
        private ImageList placeHolderImageList;
        private ParameterGrid parameterGrid1;
        /// <summary>
        /// Both names start empty so the label can be formatted even when only one of the two
        /// setters has run.
        /// </summary>
        private string namespaceName = string.Empty;
        private string procedureName = string.Empty;
        private string assemblyPath = string.Empty;
        private bool formIsValid = true;
        #endregion

        public ExecuteProcedureForm()
        {
            InitializeComponent();
        }

        #region Events
        /// <summary>
        /// Occurs when a request is submitted to the provisioning engine
        /// </summary>
        [Description("Occurs when a request is submitted to the provisioning engine ")]
        internal event EventHandler<RequestSubmissionEventArgs> MpsRequestSubmitted;
        
        /// <summary>
        /// Occurs when a response is returned from the provisioning engine
        /// </summary>
        [Description("Occurs when a response is returned from the provisioning engine ")]
        internal event EventHandler<RequestSubmissionEventArgs> MpsResponseRecieved;
        #endregion

        #region Properties
        public bool FormIsValid
        {
            get { return formIsValid; }
        }
        
        /// <summary>
        /// Hands the schema straight to the grid; the form keeps no copy of it.
        /// </summary>
        internal XmlSchema Schema
        {
            set { parameterGrid1.Schema = value; }
        }
        
        internal string NamespaceName
        {
            // Either name setter may run first, because each one rebuilds the label from both
            // stored names; a name not yet set shows as empty, so setting only NamespaceName to
            // "Ns" gives "<[Ns]::[]>".
            set { 
                namespaceName = value;
                label1.Text = string.Format(CultureInfo.InvariantCulture, LabelText, 
                    new object[] { namespaceName, procedureName });
            }
        }

        internal string AssemblyPath
        {
            set { assemblyPath = value; }
        }

        internal string ProcedureName
        {
            set {
                procedureName = value;
                label1.Text = string.Format(CultureInfo.InvariantCulture, LabelText, 
                    new object[] { namespaceName, procedureName });
            }
        }
        #endregion

        #region Event Helpers
        /// <summary>
        /// Raises the event only when a handler is attached; the sender from the button click is
        /// passed through, so handlers receive the OK button rather than the form.
        /// </summary>
        private void OnMpsRequestSubmitted(object sender, RequestSubmissionEventArgs e)
        {
            if (null != MpsRequestSubmitted)
            {
                MpsRequestSubmitted(sender, e);
            }
        }

        private void OnMpsResponseRecieved(object sender, RequestSubmissionEventArgs e)
        {
            if (null != MpsResponseRecieved)
            {
                MpsResponseRecieved(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Builds the request from the grid, submits it as a trusted request and reports both the
        /// request and the response through the form's events; the Cancel button closes the dialog
        /// through its DialogResult instead.
        /// </summary>
        private void OkButton_Click(object sender, System.EventArgs e)
        {
            string sParameters = string.Empty;

            try
            {
                sParameters = parameterGrid1.Document.OuterXml;
            }
            catch (NullReferenceException)
            {
                // Assume this parameter validation means no parameters required and hence no grid 
                // See the Schema property 
                sParameters = "<executeData />";
            }
            
            // If the grid's XML carries either marker string, all parameters are dropped and an
            // empty executeData element is sent instead.
            if (sParameters.Contains("NoParametersNeeded"))
            {
                sParameters = "<executeData />";
            }
            if (sParameters.Contains("UnableToGenerateClass"))
            {
                sParameters = "<executeData />";
            }

            // Remove namespace prefixes
            sParameters = Utilities.RemoveNamespaceFromString(sParameters, "xmlns=\"");
            sParameters = Utilities.RemoveNamespaceFromString(sParameters, "xmlns:xsi=\"");
            sParameters = Utilities.RemoveNamespaceFromString(sParameters, "xmlns:xsd=\"");

            // Remove anything that came before the <executeData element
            if (!sParameters.StartsWith("<executeData "))
            {
                // Drops any leading text such as an XML declaration, so "<?xml
                // version=\"1.0\"?><executeData a=\"1\" />" becomes "<executeData a=\"1\" />".
                sParameters = sParameters.Substring(sParameters.IndexOf("<executeData "));
            }
            
            // The parameters become the body of the execute element, and the after element merges
            // executeData back into the request's data node; with namespace "A", procedure "B" and
            // no parameters, the execute element reads <execute namespace="A"
            // procedure="B"><executeData /><after .../></execute>.
            string sXml = string.Format(CultureInfo.InvariantCulture,
                "<request><data /><procedure>"
                + "<execute namespace=\"{1}\" procedure=\"{2}\">"
                + "{0}<after source=\"executeData\" destination=\"data\" mode=\"merge\" />"
                + "</execute></procedure></request>",
                sParameters, 
                namespaceName,
                procedureName);
       
            XmlDocument xsRequestDoc = new XmlDocument();
           
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Malformed text from the grid or from the names surfaces here as XmlException,
                // before either event fires.
                xsRequestDoc.LoadXml(sXml);

                OnMpsRequestSubmitted(sender, new RequestSubmissionEventArgs(xsRequestDoc, RequestSubmissionMode.Request));
                MpfRequest mpfRequest = new MpfRequest();
                // Passing true selects the trusted path in MpfRequest, which sends the XML alone
                // without reading the namespace and procedure attributes.
                XmlDocument xsResponseDoc = mpfRequest.SubmitRequest(xsRequestDoc, true);
                OnMpsResponseRecieved(sender, new RequestSubmissionEventArgs(xsResponseDoc, RequestSubmissionMode.Response));
                Cursor.Current = Cursors.Default;
            }
            catch (XmlException exXml)
            {
                MessageBox.Show(String.Format(CultureInfo.InvariantCulture, "Document is not valid Xml ({0}).",
                    exXml.Message), Resources.SdkAlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Restores the cursor on every path, including when an exception propagates.
                Cursor.Current = Cursors.Default;
            }

        }

        /// <summary>
        /// Disposes the designer container, which owns the image list, and then lets the base form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.label1 = new Label();
            this.placeHolderImageList = new ImageList(this.components);
            this.parameterGrid1 = new ParameterGrid();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(344, 257);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = Resources.ExecuteProcFormButtonCancel;
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Location = new Point(263, 257);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = Resources.ExecuteProcFormButtonOk;
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OkButton_Click);
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label1.Location = new Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(406, 41);
            this.label1.TabIndex = 2;
            this.label1.Text = "The named procedure <[namespace]::[procedure]> requires the following parmeters:";
            // 
            // placeHolderImageList
            // 
            this.placeHolderImageList.ColorDepth = ColorDepth.Depth8Bit;
            this.placeHolderImageList.ImageSize = new Size(22, 24);
            this.placeHolderImageList.TransparentColor = Color.Transparent;
            // 
            // parameterGrid1
            // 
            this.parameterGrid1.CommandsVisibleIfAvailable = false;
            this.parameterGrid1.HelpVisible = false;
            this.parameterGrid1.Location = new Point(16, 43);
            this.parameterGrid1.Name = "parameterGrid1";
            this.parameterGrid1.PropertySort = PropertySort.NoSort;
            this.parameterGrid1.Size = new Size(403, 208);
            this.parameterGrid1.TabIndex = 3;
            this.parameterGrid1.ToolbarVisible = false;
            // 
            // ExecuteProcedureForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(431, 292);
            this.Controls.Add(this.parameterGrid1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExecuteProcedureForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "Execute Named Procedure";
            this.ResumeLayout(false);
        }
    }

}
