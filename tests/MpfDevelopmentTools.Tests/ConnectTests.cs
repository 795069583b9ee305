using System.Collections.Generic;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.Provisioning.Sdk.Addin;
using Xunit;

namespace MpfDevelopmentTools.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void LoadPlacesTheCommandsAndOpensThePaneAndToolWindows()
        {
            List<Control> toolWindows = new List<Control>();
            using (Host host = new Host())
            {
                MenuStrip menu = Host.Find<MenuStrip>(host.Ide);
                ToolStripMenuItem tools = (ToolStripMenuItem)menu.Items["toolsMenu"];
                tools.ShowDropDown();
                Assert.True(tools.DropDownItems["Microsoft.Provisioning.Sdk.Addin.Connect.MpfDevelopmentTools"].Available);
                tools.HideDropDown();

                TextBox editor = host.Open("Namespace.xml", "<namespace />");
                Assert.True(Host.MenuItem(editor.ContextMenuStrip, editor, "Microsoft.Provisioning.Sdk.Addin.Connect.RegisterMpfNamespace").Available);
                Assert.True(Host.MenuItem(editor.ContextMenuStrip, editor, "Microsoft.Provisioning.Sdk.Addin.Connect.SumbitMpfRequest").Available);

                List<string> panes = new List<string>();
                foreach (OutputWindowPane pane in ((OutputWindow)host.Ide.DTE.Windows.Item(Constants.vsWindowKindOutput).Object).OutputWindowPanes)
                {
                    panes.Add(pane.Name);
                }
                Assert.Equal(new[] { "MPF Output" }, panes);

                toolWindows.Add(host.Find<NamespaceExplorer>());
                toolWindows.Add(host.Find<ProcedureBrowser>());
                toolWindows.Add(host.Find<ContentBrowser>());
                toolWindows.Add(host.Find<FindProcedureUsage>());
                Assert.DoesNotContain(null, toolWindows);
            }
            Assert.True(toolWindows.TrueForAll(window => window.Parent.Parent == null));
        }
    }
}
