using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.Provisioning.Sdk.Addin;
using Xunit;

namespace MpfDevelopmentTools.Tests
{
    public class ConnectTests
    {
        /// <summary>
        /// Commands2.AddNamedCommand2 names each command ProgID + "." + Name, so menu items are
        /// looked up by this prefix plus the short command name.
        /// </summary>
        private const string CommandPrefix = "Microsoft.Provisioning.Sdk.Addin.Connect.";

        [Fact]
        public void LoadPlacesTheCommandsAndOpensThePaneAndToolWindows()
        {
            // Declared outside the using block so that the last assertion can inspect the windows
            // after the Host and its IDE form are disposed.
            List<Control> toolWindows = new List<Control>();
            using (Host host = new Host())
            {
                ToolStripMenuItem tools = (ToolStripMenuItem)host.Find<MenuStrip>().Items["toolsMenu"];
                // The drop-down is shown before Available is read, so the item is checked as a
                // user sees it when opening the Tools menu.
                tools.ShowDropDown();
                Assert.True(tools.DropDownItems[CommandPrefix + "MpfDevelopmentTools"].Available);
                tools.HideDropDown();

                TextBox editor = host.Open("Namespace.xml", "<namespace />");
                Assert.True(Host.MenuItem(editor.ContextMenuStrip, editor, CommandPrefix + "RegisterMpfNamespace").Available);
                Assert.True(Host.MenuItem(editor.ContextMenuStrip, editor, CommandPrefix + "SumbitMpfRequest").Available);

                // The test never writes Project.csproj; it expects the opened project to list
                // Namespace.xml, written by Open above, as a child keyed by its file name.
                host.Ide.OpenProject(Path.Combine(host.Folder, "Project.csproj"));
                TreeView solution = host.Find<TreeView>("solutionTree");
                solution.SelectedNode = solution.Nodes[0].Nodes["Namespace.xml"];
                Assert.True(Host.MenuItem(solution.ContextMenuStrip, solution, CommandPrefix + "SolnRegisterMpfNamespace").Available);

                List<string> panes = new List<string>();
                // The Output window's automation object is an OutputWindow, and its panes are
                // collected by name.
                foreach (OutputWindowPane pane in ((OutputWindow)host.Ide.DTE.Windows.Item(Constants.vsWindowKindOutput).Object).OutputWindowPanes)
                {
                    panes.Add(pane.Name);
                }
                Assert.Equal(new[] { "MPF Output" }, panes);

                toolWindows.Add(host.Find<NamespaceExplorer>());
                toolWindows.Add(host.Find<ProcedureBrowser>());
                toolWindows.Add(host.Find<ContentBrowser>());
                toolWindows.Add(host.Find<FindProcedureUsage>());
                // Find gives null for a control it does not find, so this checks that all four
                // tool windows exist.
                Assert.DoesNotContain(null, toolWindows);
            }
            // After disposal, the tab page holding each window no longer sits in a TabControl.
            Assert.True(toolWindows.TrueForAll(window => window.Parent.Parent == null));
        }

        [Fact]
        public void ShowAllToolWindowsOpensClosedWindowsAgain()
        {
            using (Host host = new Host())
            {
                // Closes the window under each of these GUIDs without saving; the next line checks
                // that the Namespace Explorer is gone.
                foreach (string guid in new[] { "{BF898C3A-786B-4fa7-9C78-0BF84F9E3D86}", "{BEA48D58-A449-4920-96F8-EE96FC6766E0}", "{F7B0FD7A-AE43-4c46-B42B-754CB2D7D5FB}", "{F04DB236-8D4C-435a-B53B-E3F5346D282E}" })
                {
                    host.Ide.DTE.Windows.Item(guid).Close(vsSaveChanges.vsSaveChangesNo);
                }
                Assert.Null(host.Find<NamespaceExplorer>());

                ToolStripMenuItem tools = (ToolStripMenuItem)host.Find<MenuStrip>().Items["toolsMenu"];
                tools.ShowDropDown();
                tools.DropDownItems[CommandPrefix + "MpfDevelopmentTools"].PerformClick();

                NamespaceExplorer explorer = host.Find<NamespaceExplorer>();
                // The explorer's tab page must be the selected tab, so the command also brings it
                // to the front.
                Assert.Same(explorer.Parent, ((TabControl)explorer.Parent.Parent).SelectedTab);
                Assert.NotNull(host.Find<ProcedureBrowser>());
                Assert.NotNull(host.Find<ContentBrowser>());
                Assert.NotNull(host.Find<FindProcedureUsage>());
            }
        }

        [Fact]
        public void RegisterNamespaceFromTheCodeWindowRefreshesTheExplorer()
        {
            using (Host host = new Host())
            {
                // Register opens Namespaces.xml with Host.Namespaces and runs RegisterMpfNamespace
                // from the code window's context menu.
                host.Register(Host.Namespaces);
                Assert.Contains("=== Successfully registered namespace with Provisioning Server ===", host.Output);

                // registered again, a namespace replaces the earlier one
                host.RunCodeWindowCommand("RegisterMpfNamespace");
                TreeNode root = host.Find<TreeView>("namespaceTree").Nodes[0];
                // Host.Namespaces declares Greet before Format, yet the tree lists Format first.
                Assert.Equal(new[] { "Provider", "Sample" }, new[] { root.Nodes[0].Text, root.Nodes[1].Text });
                Assert.Equal(new[] { "Format", "Greet" }, new[] { root.Nodes[1].Nodes[0].Text, root.Nodes[1].Nodes[1].Text });

                host.Open("Other.xml", "<other />");
                host.RunCodeWindowCommand("RegisterMpfNamespace");
                // Other.xml holds no namespaces element, so registering it fails. Carriage returns
                // are stripped so that line breaks compare as \n.
                Assert.EndsWith("=== Failed to register namespace with Provisioning server ===\n{0}(:{1}) {2}", host.Output.Replace("\r", string.Empty));

                // Same content as the document for which both commands were available in the load
                // test; only the .txt name differs.
                TextBox text = host.Open("Notes.txt", "<namespace />");
                Assert.False(Host.MenuItem(text.ContextMenuStrip, text, CommandPrefix + "RegisterMpfNamespace").Available);
                Assert.False(Host.MenuItem(text.ContextMenuStrip, text, CommandPrefix + "SumbitMpfRequest").Available);
            }
        }

        [Fact]
        public void RegisterNamespaceFromASolutionExplorerItem()
        {
            using (Host host = new Host())
            {
                // The file is written but not opened, so the active-document check below shows
                // that the command opened it.
                File.WriteAllText(Path.Combine(host.Folder, "Namespaces.xml"), Host.Namespaces);
                host.Ide.OpenProject(Path.Combine(host.Folder, "Project.csproj"));
                TreeView solution = host.Find<TreeView>("solutionTree");
                solution.SelectedNode = solution.Nodes[0].Nodes["Namespaces.xml"];
                Host.MenuItem(solution.ContextMenuStrip, solution, CommandPrefix + "SolnRegisterMpfNamespace").PerformClick();

                Assert.Contains("=== Successfully registered namespace with Provisioning Server ===", host.Output);
                // These are Provider and Sample, the two namespaces of Host.Namespaces.
                Assert.Equal(2, host.Find<TreeView>("namespaceTree").Nodes[0].Nodes.Count);
                Assert.Equal("Namespaces.xml", host.Ide.DTE.ActiveDocument.Name);
            }
        }

        [Fact]
        public void SubmitRequestShowsTheResponseOrSaysTheDocumentIsNotXml()
        {
            using (Host host = new Host())
            {
                // opened as the Solution Explorer opens it: the focused editor comes with all its lines selected
                File.WriteAllText(Path.Combine(host.Folder, "Request.xml"), "<request><procedure><execute namespace='Sample' procedure='Greet'><executeData><name>World</name></executeData></execute></procedure></request>\n");
                host.Ide.OpenProject(Path.Combine(host.Folder, "Project.csproj"));
                TreeView solution = host.Find<TreeView>("solutionTree");
                // Host.DoubleClick raises a second press and release, then the double click
                // itself.
                Host.DoubleClick(solution, solution.Nodes[0].Nodes["Request.xml"]);
                Assert.True(host.Editor.Focused);
                // Answering records every modal dialog, so an empty list means no message box came
                // up.
                Assert.Empty(Host.Answering(() => host.RunCodeWindowCommand("SumbitMpfRequest")));
                Assert.Contains("=== Call to provisioning service finished ===", host.Output);
                // The response echoes the name element sent in executeData.
                Assert.Contains("<response>\n\t<data>\n\t\t<name>World</name>", host.Output.Replace("\r", string.Empty));

                // The request element is never closed, so parsing fails.
                host.Open("Broken.xml", "<request>");
                // The one error dialog is answered with OK; its record is the caption Provisioning
                // SDK, then the message.
                List<string> dialogs = Host.Answering(() => host.RunCodeWindowCommand("SumbitMpfRequest"), Host.Press("OK"));
                Assert.Single(dialogs);
                Assert.StartsWith("Provisioning SDK: Document is not valid Xml (", dialogs[0]);
            }
        }
    }
}
