/*
 * Provides the add-in's Tools Options page: three text boxes for the configuration server,
 * configuration database and provisioning site name, plus two maintenance buttons.
 * OptionPageProperties exposes the same three settings as automation properties that read and
 * write a current-user registry key through OptionsPage's static helpers, with no state of their
 * own. On OnAfterCreated the page fills its boxes from that key and falls back to Utilities values
 * for any empty box. OnOK writes all three boxes back, and OnCancel discards edits. One button
 * sets a machine-wide references key; the other checks and optionally patches Visual Studio's XSLT
 * schema file.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.Provisioning.Sdk.Addin.Properties;
using Microsoft.Win32;
using Microsoft.VisualStudio.CommandBars;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// This class defines the options page used by the AddIn
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class OptionPageProperties
    {
        /// <summary>
        /// Gets or sets the configuration server.
        /// </summary>
        /// <value>The configuration server.</value>
        public string ConfigurationServer
        {
            get
            {
                // Reads the registry on every get and caches nothing, so it always shows the
                // latest value, including one just saved by OptionsPage.OnOK.
                return OptionsPage.GetStringFromRegistry(SdkConstants.OptionsConfigurationServerKey);
            }

            set
            {
                // Writes immediately under the current-user SDK key; a registry failure is shown
                // in a message box rather than thrown to the automation caller.
                OptionsPage.SetValueToRegistry(SdkConstants.OptionsConfigurationServerKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the configuration database.
        /// </summary>
        /// <value>The configuration database.</value>
        public string ConfigurationDatabase
        {
            get
            {
                // Same registry-backed pattern as ConfigurationServer, using the database value
                // name.
                return OptionsPage.GetStringFromRegistry(SdkConstants.OptionsConfigurationDatabaseKey);
            }

            set
            {
                OptionsPage.SetValueToRegistry(SdkConstants.OptionsConfigurationDatabaseKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the site.
        /// </summary>
        /// <value>The name of the site.</value>
        public string SiteName
        {
            get
            {
                // Same registry-backed pattern, using the site name value.
                return OptionsPage.GetStringFromRegistry(SdkConstants.OptionsSiteNameKey);
            }

            set
            {
                OptionsPage.SetValueToRegistry(SdkConstants.OptionsSiteNameKey, value);
            }
        }
    }

    /// <summary>
    /// The options page
    /// </summary>
    public class OptionsPage : UserControl, IDTToolsOptionsPage
    {
        /// <summary>
        /// Defines the PropertiesClass
        /// </summary>
        private static OptionPageProperties propertiesObject = new OptionPageProperties();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Label of the configuration server.
        /// </summary>
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Label of the configuration database.
        /// </summary>
        private System.Windows.Forms.Label label2;

        /// <summary>
        /// The configuration server text box.
        /// </summary>
        private System.Windows.Forms.TextBox configurationServer;

        /// <summary>
        /// The configuration database text box.
        /// </summary>
        private System.Windows.Forms.TextBox configurationDatabase;

        /// <summary>
        /// The site name text box.
        /// </summary>
        private System.Windows.Forms.TextBox siteName;

        /// <summary>
        /// Label of the site name.
        /// </summary>
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// The reset registry button.
        /// </summary>
        private System.Windows.Forms.Button resetRegistryButton;

        /// <summary>
        /// Description of the reset registry button.
        /// </summary>
        private System.Windows.Forms.Label label5;

        /// <summary>
        /// The XSLT schema check button.
        /// </summary>
        private System.Windows.Forms.Button enforceXmlSchema;

        /// <summary>
        /// Description of the XSLT schema check button.
        /// </summary>
        private System.Windows.Forms.Label label7;

        /// <summary>
        /// The registry keys group.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox1;

        /// <summary>
        /// The XSLT intellisense group.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox2;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsPage"/> class.
        /// </summary>
        public OptionsPage()
        {
            // Default constructor
            InitializeComponent();
        }

        #region IDTToolsOptionsPage Members

        /// <summary>
        /// Called to get the automation (aka grid) object of the options page
        /// </summary>
        /// <param name="PropertiesObject">A reference to the Autom,ation object</param>
        public void GetProperties(ref object PropertiesObject)
        {
            // Hands out the one static instance shared by every page. Because its properties keep
            // no fields, every caller sees the same registry values.
            PropertiesObject = OptionsPage.propertiesObject;
        }

        #endregion

        #region IDToolsOptionsPage Members

        /// <summary>
        /// Called after this page is created. 
        /// </summary>
        /// <param name="DTEObject">A reference to the running DTE object</param>
        public void OnAfterCreated(DTE DTEObject)
        {
            // Load data from registry
            this.configurationServer.Text = OptionsPage.GetStringFromRegistry(SdkConstants.OptionsConfigurationServerKey);
            this.configurationDatabase.Text = OptionsPage.GetStringFromRegistry(SdkConstants.OptionsConfigurationDatabaseKey);
            this.siteName.Text = OptionsPage.GetStringFromRegistry(SdkConstants.OptionsSiteNameKey);

            // Fall back to sdk if registry is empty
            if (this.configurationServer.Text.Length == 0)
            {
                // The fallback only fills the box. Nothing is written until OnOK, so if the user
                // cancels, the registry stays empty and the next open falls back again.
                this.configurationServer.Text = Utilities.GetMpfClientMpfServer();
            }

            if (this.configurationDatabase.Text.Length == 0)
            {
                this.configurationDatabase.Text = Utilities.GetMpfClientConfigDatabase();
            }

            if (this.siteName.Text.Length == 0)
            {
                this.siteName.Text = Utilities.GetMpfSiteName();
            }
        }

        /// <summary>
        /// Called when the user cancels the options page
        /// </summary>
        public void OnCancel()
        {
        }

        /// <summary>
        /// Called when the user presses the help button
        /// </summary>
        public void OnHelp()
        {
        }

        /// <summary>
        /// Called when the user presses the OK button
        /// </summary>
        public void OnOK()
        {
            // All three boxes are saved as shown, fallback text included. An empty box stores an
            // empty string, which again triggers the fallback in OnAfterCreated next time.
            OptionsPage.SetValueToRegistry(SdkConstants.OptionsConfigurationServerKey, this.configurationServer.Text);
            OptionsPage.SetValueToRegistry(SdkConstants.OptionsConfigurationDatabaseKey, this.configurationDatabase.Text);
            OptionsPage.SetValueToRegistry(SdkConstants.OptionsSiteNameKey, this.siteName.Text);
        }
        #endregion

        /// <summary>
        /// Gets the string from registry.
        /// </summary>
        /// <param name="valueName">Name of the value.</param>
        /// <returns>Value from the registry</returns>
        internal static string GetStringFromRegistry(string valueName)
        {
            try
            {
                // Opens the key read-only. If the key does not exist, OpenSubKey returns null and
                // the GetValue call throws NullReferenceException, which the catch below turns
                // into an empty string.
                using (RegistryKey keyRead = Registry.CurrentUser.OpenSubKey(SdkConstants.OptionsMpsSdkRegistryRoot, false))
                {
                    // A missing value under an existing key returns null here, not an empty
                    // string.
                    return (string)keyRead.GetValue(valueName);
                }
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the registry API is also mapped to an empty string, so
                // callers can test the result with Length.
                return string.Empty;
            }
            catch (NullReferenceException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes a string value to the registry
        /// </summary>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        internal static void SetValueToRegistry(string valueName, string value)
        {
            try
            {
                // CreateSubKey opens the key or creates it when absent, so the first save works on
                // a profile that has never stored settings.
                using (RegistryKey keyWrite = Registry.CurrentUser.CreateSubKey(SdkConstants.OptionsMpsSdkRegistryRoot))
                {
                    // Stored explicitly as a string value so that the string cast in
                    // GetStringFromRegistry matches on read.
                    keyWrite.SetValue(valueName, value, RegistryValueKind.String);
                }
            }
            catch (Exception oops)
            {
                // Shows the raw exception message with no title; the caller carries on as if the
                // value had been saved.
                MessageBox.Show(oops.Message);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles the Click event of the resetRegistryButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ResetRegistryButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Writes under the local-machine hive. Any failure here, such as missing write
                // access, lands in the catch and is reported with its message.
                using (RegistryKey regMpfLocation = Registry.LocalMachine.CreateSubKey(SdkConstants.OptionsMpsReferencesKey))
                {
                    // An empty value name sets the key's default value, here to the references
                    // path constant.
                    regMpfLocation.SetValue(string.Empty, SdkConstants.OptionsMpsReferencesPath, RegistryValueKind.String);
                }

                MessageBox.Show(
                    Resources.OptionsSuccessUpdateKeyMessage,
                    Resources.SdkAlertTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception oops)
            {
                // The resource text is a format string whose {0} receives the exception message.
                MessageBox.Show(
                    string.Format(CultureInfo.InvariantCulture, Resources.OptionsFailedUpdateKeyMessage, oops.Message),
                    Resources.SdkAlertTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles the Click event of the enforceXmlSchema control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void enforceXmlSchema_Click(object sender, EventArgs e)
        {
            // Finds the Visual Studio install directory from its setup key, so the schema path
            // below is built relative to that directory.
            RegistryKey openKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0\Setup\VS");
            string vsPath = openKey.GetValue("ProductDir") as string;
            openKey.Close();
            string xsltXsdPath = System.IO.Path.Combine(vsPath, "xml\\schemas\\xslt.xsd");

            // The reader is opened before the try; the finally closes it after the scan, whether
            // or not reading throws.
            TextReader reader = new StreamReader(xsltXsdPath);
            bool foundExtension = false;
            StringBuilder filedata = new StringBuilder();
            try
            {
                // Reads until Peek returns -1 at end of stream, copying every line into filedata
                // so the whole file can be written back unchanged apart from the insertion.
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine();
                    // AppendLine ends each line with Environment.NewLine, so a rewrite normalises
                    // the file's line endings.
                    filedata.AppendLine(line);
                    // This is an exact substring test on a single line. A declaration with
                    // different spacing, attribute order or line breaks is not recognised, so the
                    // element would be added again.
                    if (line.Contains("<xs:element name=\"template\" type=\"template\" />"))
                    {
                        foundExtension = true;
                    }
                }
            }
            finally
            {
                reader.Close();
            }

            // Only the Yes answer below touches the file; answering No leaves it as it was.
            if (foundExtension)
            {
                MessageBox.Show("The XSLT schema file already contains the extension", Resources.SdkAlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                DialogResult result = MessageBox.Show("WARNING: the XSLT schema file does not contain the extension. Would you like to update it now?", Resources.SdkAlertTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                // StringBuilder.Replace inserts the declaration before every closing schema tag in
                // the buffer. The full text is then written back over the original file.
                if (result == DialogResult.Yes)
                {
                    //// Add intellisense support 
                    filedata = filedata.Replace("</xs:schema>", "\t<xs:element name=\"template\" type=\"template\" />\r\n</xs:schema>");
                    try
                    {
                        // Passing false for append truncates the file before writing.
                        TextWriter writer = new StreamWriter(xsltXsdPath, false);
                        writer.Write(filedata.ToString());
                        writer.Close();
                        MessageBox.Show("Schema file updated successfully", Resources.SdkAlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception oops)
                    {
                        // A write failure, for example no permission on the install folder, is
                        // reported with the exception message and no retry is made.
                        MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Unable to update the schema file ({0})", oops.Message), Resources.SdkAlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.configurationServer = new System.Windows.Forms.TextBox();
            this.configurationDatabase = new System.Windows.Forms.TextBox();
            this.siteName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.resetRegistryButton = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.enforceXmlSchema = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();

            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(-3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(103, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Configuration Server";

            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(-2, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(118, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Configuration Database";

            // configurationServer
            this.configurationServer.Location = new System.Drawing.Point(136, 5);
            this.configurationServer.Name = "configurationServer";
            this.configurationServer.Size = new System.Drawing.Size(254, 20);
            this.configurationServer.TabIndex = 1;

            // configurationDatabase
            this.configurationDatabase.Location = new System.Drawing.Point(136, 31);
            this.configurationDatabase.Name = "configurationDatabase";
            this.configurationDatabase.Size = new System.Drawing.Size(254, 20);
            this.configurationDatabase.TabIndex = 2;

            // siteName
            this.siteName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.siteName.Location = new System.Drawing.Point(136, 57);
            this.siteName.Name = "siteName";
            this.siteName.Size = new System.Drawing.Size(254, 20);
            this.siteName.TabIndex = 3;

            // label3
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(-3, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Provisioning Site";

            // resetRegistryButton
            this.resetRegistryButton.Location = new System.Drawing.Point(10, 19);
            this.resetRegistryButton.Name = "resetRegistryButton";
            this.resetRegistryButton.Size = new System.Drawing.Size(164, 23);
            this.resetRegistryButton.TabIndex = 4;
            this.resetRegistryButton.Text = Resources.OptionPageButtonResetRegistry;
            this.resetRegistryButton.UseVisualStyleBackColor = true;
            this.resetRegistryButton.Click += new System.EventHandler(this.ResetRegistryButton_Click);

            // label5
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label5.Location = new System.Drawing.Point(3, 44);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(381, 42);
            this.label5.TabIndex = 7;
            this.label5.Text = "Clicking this button will cause the registry keys allowing Visual Studio's Add Reference dialog to locate the assemblies needed for developing solutions for the Microsoft Provisioning System.";

            // enforceXmlSchema
            this.enforceXmlSchema.Location = new System.Drawing.Point(7, 19);
            this.enforceXmlSchema.Name = "enforceXmlSchema";
            this.enforceXmlSchema.Size = new System.Drawing.Size(164, 23);
            this.enforceXmlSchema.TabIndex = 5;
            this.enforceXmlSchema.Text = "Check / Update";
            this.enforceXmlSchema.UseVisualStyleBackColor = true;
            this.enforceXmlSchema.Click += new System.EventHandler(this.enforceXmlSchema_Click);

            // label7
            this.label7.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label7.Location = new System.Drawing.Point(3, 45);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(381, 42);
            this.label7.TabIndex = 10;
            this.label7.Text = "Clicking this button will check the intellisense file for XSLT and update it to ensure that it contains the extension to enable XSLT Intellisense in MPS requests and procedures.\r\n";

            // groupBox1
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.resetRegistryButton);
            this.groupBox1.Location = new System.Drawing.Point(1, 83);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(390, 89);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Reset SDK Registry Keys";

            // groupBox2
            this.groupBox2.Controls.Add(this.enforceXmlSchema);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Location = new System.Drawing.Point(1, 181);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(390, 94);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "XSLT Intellisense Support";

            // OptionsPage
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.siteName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.configurationDatabase);
            this.Controls.Add(this.configurationServer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "OptionsPage";
            this.Size = new System.Drawing.Size(393, 309);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
