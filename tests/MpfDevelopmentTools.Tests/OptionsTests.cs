/*
 * Drives the General Options page under Tools > Options through the host's menu strip and checks
 * what the page reads and writes. The first test clears the three DTE option values, opens the
 * page, records what its text boxes show, edits two boxes and presses OK, then reopens the page
 * and cancels, comparing the DTE values after each step. The values that were there before are put
 * back in a finally block. The second test presses the page's registry and schema buttons in a
 * fixed order and checks the dialog texts that come back, a registry value and the schema file's
 * contents. It then repeats the schema step while the file is held open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MpfDevelopmentTools.Tests
{
    /// <summary>Tools > Options > Microsoft Provisioning System > General Options.</summary>
    public class OptionsTests
    {
        /// <summary>
        /// Text box names on the page, in the same order as the DTE property names in the first
        /// test, so the lists of shown and saved values compare position by position.
        /// </summary>
        private static readonly string[] Keys = { "configurationServer", "configurationDatabase", "siteName" };

        [Fact]
        public void OkSavesTheOptionsThatThePageAndItsAutomationObjectGiveBack()
        {
            using (Host host = new Host())
            {
                EnvDTE.Properties options = host.Ide.DTE.Properties["Microsoft Provisioning System", "General Options"];
                string[] names = { "ConfigurationServer", "ConfigurationDatabase", "SiteName" };
                // A null value is stored as an empty string, and the finally block writes these
                // values back whatever the test does.
                object[] earlier = Array.ConvertAll(names, name => options.Item(name).Value ?? string.Empty);
                try
                {
                    // not set yet: the page shows the MPF client's values
                    Array.ForEach(names, name => options.Item(name).Value = string.Empty);
                    // Filled inside the dialog handler, because the boxes can only be read while
                    // the page is open.
                    List<string> shown = new List<string>();
                    Host.Answering(() => OpenOptions(host), form =>
                    {
                        shown.AddRange(Array.ConvertAll(Keys, key => Host.Find<TextBox>(form, key).Text));
                        Host.Find<TextBox>(form, "configurationServer").Text = "tcp:mps01";
                        Host.Find<TextBox>(form, "siteName").Text = "Hosting";
                        Host.Press("okButton")(form);
                    });
                    Assert.Equal(new[] { "127.0.0.1," + host.Server.Port, "MPFConfig", "Default" }, shown);
                    // Only the server and site were edited, yet the database now holds MPFConfig,
                    // so OK also saves the default value the page showed for it.
                    Assert.Equal(new object[] { "tcp:mps01", "MPFConfig", "Hosting" }, Array.ConvertAll(names, name => options.Item(name).Value));

                    shown.Clear();
                    Host.Answering(() => OpenOptions(host), form =>
                    {
                        shown.AddRange(Array.ConvertAll(Keys, key => Host.Find<TextBox>(form, key).Text));
                        Host.Find<TextBox>(form, "siteName").Text = "Cancelled";
                        Host.Press("cancelButton")(form);
                    });
                    // On reopening, the page shows the values saved by OK instead of the defaults.
                    Assert.Equal(new[] { "tcp:mps01", "MPFConfig", "Hosting" }, shown);
                    // Cancel drops the edited site name, so the value saved earlier remains.
                    Assert.Equal("Hosting", options.Item("SiteName").Value);
                }
                finally
                {
                    for (int i = 0; i < names.Length; i++)
                    {
                        options.Item(names[i]).Value = earlier[i];
                    }
                }
            }
        }

        [Fact]
        public void ResetRegistryKeysAndUpdateTheXsltSchema()
        {
            using (Host host = new Host())
            {
                // The copy overwrites any file left by an earlier run, so each run starts from the
                // schema as shipped beside the test binaries.
                string xsltSchema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xml\\schemas\\xslt.xsd");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xslt.xsd"), xsltSchema, true);

                // The handlers answer dialogs in turn: reset the registry and acknowledge; enforce
                // the schema, agree to update and acknowledge; enforce again and acknowledge; then
                // cancel the page. Each entry that comes back is a caption and text, and the
                // Options page itself shows as "Options: " with empty text.
                List<string> dialogs = Host.Answering(
                    () => OpenOptions(host),
                    Host.Press("resetRegistryButton"),
                    Host.Press("OK"),
                    Host.Press("enforceXmlSchema"),
                    Host.Press("Yes"),
                    Host.Press("OK"),
                    Host.Press("enforceXmlSchema"),
                    Host.Press("OK"),
                    Host.Press("cancelButton"));

                Assert.Equal(
                    new[]
                    {
                        "Options: ",
                        "Provisioning SDK: Registry successfully updated.",
                        "Options: ",
                        "Provisioning SDK: WARNING: the XSLT schema file does not contain the extension. Would you like to update it now?",
                        "Provisioning SDK: Schema file updated successfully",
                        "Options: ",
                        "Provisioning SDK: The XSLT schema file already contains the extension",
                        "Options: ",
                    },
                    dialogs);
                // After the reset, the default value of the SDK's AssemblyFoldersEx key holds this
                // folder.
                Assert.Equal(
                    @"C:\Program Files\Microsoft Hosting\Development\References\",
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\v2.0.50727\AssemblyFoldersEx\MPS SDK").GetValue(string.Empty));
                // The added element is the last child of the schema, written with a tab indent and
                // CRLF before the closing tag.
                Assert.Contains("\t<xs:element name=\"template\" type=\"template\" />\r\n</xs:schema>", File.ReadAllText(xsltSchema));

                // a schema file that cannot be written stays as it was, and the page says so
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xslt.xsd"), xsltSchema, true);
                // The stream is opened with read-only sharing, so the page cannot write the file
                // while it is open.
                using (new FileStream(xsltSchema, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    dialogs = Host.Answering(() => OpenOptions(host), Host.Press("enforceXmlSchema"), Host.Press("Yes"));
                }
                // Index 2 is the third dialog, after the Options page and the update question.
                Assert.StartsWith("Provisioning SDK: Unable to update the schema file (", dialogs[2]);
                Assert.DoesNotContain("<xs:element name=\"template\" type=\"template\" />", File.ReadAllText(xsltSchema));
            }
        }

        /// <summary>
        /// Shows the Tools drop-down first and then clicks its Options item, the same path a user
        /// takes through the menu.
        /// </summary>
        private static void OpenOptions(Host host)
        {
            ToolStripMenuItem tools = (ToolStripMenuItem)host.Find<MenuStrip>().Items["toolsMenu"];
            tools.ShowDropDown();
            tools.DropDownItems["optionsMenuItem"].PerformClick();
        }
    }
}
