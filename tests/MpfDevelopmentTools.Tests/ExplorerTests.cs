/*
 * Exercises the add-in's Namespace Explorer, Procedure Browser, Content Browser and Find Procedure
 * Usage windows. In Host.Namespaces, Sample::Greet calls Sample::Format, and Format calls
 * Provider::Write inside a try and then calls Greet back. Tests click tree nodes through Host,
 * which selects a node and raises its mouse events by reflection, and they reach context menus
 * kept in private fields with Host.Menu. Effects are checked in the UI, in the Output window and
 * in the configuration database through Host.Sql, whose COUNT results come back as long.
 * SelectGreet and RunProcedureCommand hold the steps most tests share: register, then click Greet.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Microsoft.Provisioning.Sdk.Addin;
using Xunit;

namespace MpfDevelopmentTools.Tests
{
    /// <summary>The tool windows on the namespaces that Host.Namespaces registers.</summary>
    public class ExplorerTests
    {
        [Fact]
        public void SelectingAProcedureFillsTheBrowserTheFindFieldsAndTheProperties()
        {
            using (Host host = new Host())
            {
                host.Register(Host.Namespaces);
                // Host starts the configuration server with the site Default, the only site before
                // the insert below.
                Assert.Equal(new object[] { "Default" }, System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(host.Find<ComboBox>("provSiteList").Items)));
                host.Find<Button>("refreshButton").PerformClick();
                TreeView tree = host.Find<TreeView>("namespaceTree");

                // Namespaces sit under the first root in the order Provider, Sample, so index 1 is
                // Sample.
                Host.Click(tree, tree.Nodes[0].Nodes[1], MouseButtons.Left);
                Assert.Equal("Sample", ((MpfNamespace)host.Find<PropertyGrid>().SelectedObject).NamespaceName);

                // Selecting a procedure fills the Procedure Browser, the find fields and the
                // property grid together.
                Host.Click(tree, tree.Nodes[0].Nodes[1].Nodes["Greet"], MouseButtons.Left);
                Assert.Equal("Sample::Greet", host.Find<TreeView>("procedureTree").Nodes[0].Text);
                Assert.Equal("Sample", host.Find<TextBox>("namespaceTextBox").Text);
                Assert.Equal("Greet", host.Find<TextBox>("procedureTextBox").Text);
                Assert.Equal("Greet", ((MpfProcedure)host.Find<PropertyGrid>().SelectedObject).ProcedureName);

                // with more than one site, the explorer selects the MPF client's site
                host.Sql("INSERT INTO Site (SiteName) VALUES ('Another')");
                // The list is emptied so that whatever is selected afterwards can only come from
                // LoadProvisioningSites.
                ComboBox sites = host.Find<ComboBox>("provSiteList");
                sites.Items.Clear();
                host.Find<NamespaceExplorer>().LoadProvisioningSites();
                Assert.Equal("Default", sites.SelectedItem);
            }
        }

        [Fact]
        public void DeleteNamespaceRemovesItFromTheSite()
        {
            using (Host host = new Host())
            {
                host.Register(Host.Namespaces);
                TreeView tree = host.Find<TreeView>("namespaceTree");
                // The right click selects Sample, and Host.Menu reads the explorer's private
                // namespaceContextMenu field.
                Host.Click(tree, tree.Nodes[0].Nodes[1], MouseButtons.Right);
                Host.Menu(host.Find<NamespaceExplorer>(), "namespaceContextMenu").Items["deleteNamespaceMenuItem"].PerformClick();

                Assert.Single(tree.Nodes[0].Nodes);
                Assert.Equal("Provider", tree.Nodes[0].Nodes[0].Text);
                // Deleting the namespace also removes its procedures' rows. The expected value is
                // 0L because SQLite returns COUNT as a long, and the boxed values must match in
                // type.
                Assert.Equal(0L, host.Sql("SELECT COUNT(*) FROM ProcDefinition WHERE ProcedureName IN ('Greet', 'Format')"));
            }
        }

        [Fact]
        public void ExecuteProcedureSubmitsTheParametersTypedIntoTheGrid()
        {
            using (Host host = new Host())
            {
                // The one answer fills the dialog's property grid, whose properties are named
                // after GreetIn's elements: name, an xs:string, and count, an xs:int, set here as
                // an int.
                List<string> dialogs = RunProcedureCommand(host, "procedureExecuteMenuItem", form =>
                {
                    object parameters = Host.Find<PropertyGrid>(form).SelectedObject;
                    TypeDescriptor.GetProperties(parameters)["name"].SetValue(parameters, "World");
                    TypeDescriptor.GetProperties(parameters)["count"].SetValue(parameters, 3);
                    Host.Press("okButton")(form);
                    form.Close();
                });

                // This dialog has no message-box text field, so Answering records its caption
                // followed by an empty message.
                Assert.Equal(new[] { "Execute Named Procedure: " }, dialogs);
                string output = host.Output.Replace("\r", string.Empty);
                // The Output window shows the submitted request and then the response, which
                // echoes World and 3.
                Assert.Contains("=== Submitting request ===\n<request>", output);
                Assert.Contains("<execute namespace=\"Sample\" procedure=\"Greet\">\n\t\t\t<executeData>\n\t\t\t\t<name>World</name>\n\t\t\t\t<count>3</count>", output);
                Assert.Contains("Response:\n<response>\n\t<data>\n\t\t<name>World</name>\n\t\t<count>3</count>", output);
            }
        }

        [Fact]
        public void CreateSampleRequestAddsAFileToTheStartupProject()
        {
            using (Host host = new Host())
            {
                host.Ide.OpenProject(Path.Combine(host.Folder, "Project.csproj"));
                // No answers are given, so Answering would close any dialog the command raised.
                RunProcedureCommand(host, "procedureCreateSampleMenuItem");

                Assert.Equal("Request1.xml", host.Ide.DTE.ActiveDocument.Name);
                Assert.True(File.Exists(Path.Combine(host.Folder, "Request1.xml")));
                Assert.NotNull(host.Find<TreeView>("solutionTree").Nodes[0].Nodes["Request1.xml"]);
                string request = host.Editor.Text.Replace("\r", string.Empty);
                Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<request xmlns=\"http://provisioning.microsoft.com/MPF\"", request);
                // For GreetIn, the sample puts the text name in the string element and 1 in the
                // int element.
                Assert.Contains("<execute namespace=\"Sample\" procedure=\"Greet\">\n\t\t\t<executeData>\n\t\t\t\t<name>name</name>\n\t\t\t\t<count>1</count>\n\t\t\t</executeData>", request);
            }
        }

        [Fact]
        public void DeleteProcedureRemovesItAndItsSchemas()
        {
            using (Host host = new Host())
            {
                // Yes answers the confirmation, whose record names the procedure as Sample::Greet.
                List<string> dialogs = RunProcedureCommand(host, "procedureDeleteMenuItem", Host.Press("Yes"));

                Assert.Equal(new[] { "Provisioning SDK: Are you sure you want to delete this procedure? (Sample::Greet)" }, dialogs);
                Assert.Equal(0L, host.Sql("SELECT COUNT(*) FROM ProcDefinition WHERE ProcedureName = 'Greet'"));
                // GreetIn and GreetOut, the only schemas in Host.Namespaces, go with Greet.
                Assert.Equal(0L, host.Sql("SELECT COUNT(*) FROM XmlSchema"));
            }
        }

        [Fact]
        public void DeleteProcedureThatFailsLeavesItsSchemas()
        {
            using (Host host = new Host())
            {
                // The trigger aborts every delete on ProcDefinition, so removing the procedure
                // fails in the database.
                host.Sql("CREATE TRIGGER KeepProcedures BEFORE DELETE ON ProcDefinition BEGIN SELECT RAISE(ABORT, 'kept'); END");
                // Yes confirms the delete, and OK dismisses the error dialog that follows,
                // recorded as dialogs[1].
                List<string> dialogs = RunProcedureCommand(host, "procedureDeleteMenuItem", Host.Press("Yes"), Host.Press("OK"));

                Assert.Equal("Provisioning SDK: Unable to remove procedure mapping for <{0}::{1}>", dialogs[1]);
                Assert.Equal(1L, host.Sql("SELECT COUNT(*) FROM ProcDefinition WHERE ProcedureName = 'Greet'"));
                // Both of Greet's schemas remain after the failed delete.
                Assert.Equal(2L, host.Sql("SELECT COUNT(*) FROM XmlSchema"));
            }
        }

        [Fact]
        public void ProcedureBrowserShowsTheCallTree()
        {
            using (Host host = new Host())
            {
                TreeView browser = SelectGreet(host);
                TreeNode root = browser.Nodes[0];
                // format is the Execute Sample::Format node under the root's first child.
                TreeNode format = root.Nodes[0].Nodes[0];
                Assert.Equal("Sample::Format", root.Nodes[0].Text);
                Assert.Equal("Execute Sample::Format", format.Text);
                // Three levels down lies Format's call to Provider::Write inside its try. It is
                // marked as a Provider Call, and Provider is the namespace declared with a
                // providerSource.
                Assert.Equal("Execute Provider::Write (Provider Call)", format.Nodes[0].Nodes[0].Nodes[0].Text);
                Assert.Equal("Sample::Greet", format.Nodes[1].Text);
                // Format calls Greet back; that node has no children, so the cycle Greet, Format,
                // Greet is not expanded again.
                Assert.Empty(format.Nodes[1].Nodes);

                // Double-clicking a call node selects the called procedure in the Namespace
                // Explorer.
                Host.DoubleClick(browser, format);
                Assert.Equal("Format", host.Find<TreeView>("namespaceTree").SelectedNode.Text);
            }
        }

        [Fact]
        public void ContentBrowserRendersTheSelectedContentAsHtml()
        {
            using (Host host = new Host())
            {
                TreeView browser = SelectGreet(host);
                // The clicked node is Execute Sample::Format, whose content is Format's body,
                // starting with its try.
                Host.Click(browser, browser.Nodes[0].Nodes[0].Nodes[0], MouseButtons.Left);

                Assert.StartsWith("<invokeXml><try>", host.Find<ContentBrowser>().ProcedureContent);
                string html = File.ReadAllText(PrettyHtmlGenerator.GetAppRelativeFile("ContentBrowser.htm"));
                Assert.Contains("<html>", html);
                Assert.Contains("<span class=\"name\">execute</span>", html);
                // procedure="Write" is split into an attribute span, a markup span holding =" and
                // a value span.
                Assert.Contains("<span class=\"attribute\">procedure</span><span class=\"markup\">=\"</span><span class=\"value\">Write</span>", html);
            }
        }

        [Fact]
        public void FindListsTheCallersOfAProcedure()
        {
            using (Host host = new Host())
            {
                host.Register(Host.Namespaces);
                // The find fields are typed directly, without selecting a procedure in the
                // explorer.
                host.Find<TextBox>("namespaceTextBox").Text = "Sample";
                host.Find<TextBox>("procedureTextBox").Text = "Format";
                host.Find<Button>("findButton").PerformClick();

                TreeView results = host.Find<TreeView>("resultsTree");
                // Only Greet calls Sample::Format in Host.Namespaces.
                Assert.Single(results.Nodes);
                Assert.Equal("Sample::Greet", results.Nodes[0].Text);
                // The result's Tag holds its MpfProcedure. Greet declares inputSchema GreetIn, so
                // HasInputSchema is true.
                Assert.True(((MpfProcedure)results.Nodes[0].Tag).HasInputSchema);
                Host.DoubleClick(results, results.Nodes[0]);
                Assert.Equal("Greet", host.Find<TreeView>("namespaceTree").SelectedNode.Text);
            }
        }

        [Fact]
        public void InsertCallFromTheProcedureBrowserNamesTheProceduresNamespace()
        {
            using (Host host = new Host())
            {
                TreeView browser = SelectGreet(host);
                // Opened after Greet is selected, so the empty Request.xml is the active editor
                // that receives the call.
                TextBox editor = host.Open("Request.xml", string.Empty);
                // The right-clicked node is Execute Sample::Format, and the menu comes from the
                // browser's private procedureContextMenu field.
                Host.Click(browser, browser.Nodes[0].Nodes[0].Nodes[0], MouseButtons.Right);
                Host.Menu(host.Find<ProcedureBrowser>(), "procedureContextMenu").Items["procedureInsertCallMenuItem"].PerformClick();

                Assert.StartsWith("<execute namespace=\"Sample\" procedure=\"Format\">", editor.Text);
            }
        }

        /// <summary>Registers the namespaces and selects Sample::Greet in the Namespace Explorer; gives the Procedure Browser's tree.</summary>
        private static TreeView SelectGreet(Host host)
        {
            host.Register(Host.Namespaces);
            TreeView tree = host.Find<TreeView>("namespaceTree");
            // Nodes[1] is Sample, after Provider. Greet is found by key, since the tree lists
            // Format first.
            Host.Click(tree, tree.Nodes[0].Nodes[1].Nodes["Greet"], MouseButtons.Left);
            return host.Find<TreeView>("procedureTree");
        }

        /// <summary>Registers the namespaces and runs a command of Sample::Greet's menu in the Namespace Explorer, answering its dialogs.</summary>
        private static List<string> RunProcedureCommand(Host host, string menuItem, params System.Action<Form>[] answers)
        {
            host.Register(Host.Namespaces);
            TreeView tree = host.Find<TreeView>("namespaceTree");
            // The right click selects Greet, so the procedure menu acts on it.
            Host.Click(tree, tree.Nodes[0].Nodes[1].Nodes["Greet"], MouseButtons.Right);
            ToolStripItem item = Host.Menu(host.Find<NamespaceExplorer>(), "procedureContextMenu").Items[menuItem];
            // The click runs as Answering's action, which gives the answers in order to each
            // dialog that comes up.
            return Host.Answering(item.PerformClick, answers);
        }
    }
}
