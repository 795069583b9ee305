using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ConfigServer;
using EnvDTE;
using VisualStudio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MpfDevelopmentTools.Tests
{
    /// <summary>The Visual Studio stand-in with the add-in loaded from its .AddIn file, and a configuration server of its own.</summary>
    internal sealed class Host : IDisposable
    {
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "mpf-" + Guid.NewGuid().ToString("N"));
        internal readonly TdsServer Server;
        internal readonly MainForm Ide;

        internal Host()
        {
            Directory.CreateDirectory(Folder);
            Server = new TdsServer(0, Path.Combine(Folder, "MPFConfig.db"), "MPFConfig", "Default");
            Server.Start();
            Ide = new MainForm();
            Ide.Show();
            Ide.LoadAddIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Provisioning.Sdk.Addin.AddIn"));
            Application.DoEvents();
        }

        /// <summary>The text of the Output window's active pane.</summary>
        internal string Output
        {
            get { return Find<TextBox>(Ide, "outputText").Text; }
        }

        internal static T Find<T>(Control root, string name = null) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T && (name == null || child.Name == name))
                {
                    return (T)child;
                }
                T found = Find<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal T Find<T>(string name = null) where T : Control
        {
            return Find<T>(Ide, name);
        }

        /// <summary>The editor of the active document.</summary>
        internal TextBox Editor
        {
            get { return (TextBox)((TabControl)Find<TextBox>("editor").Parent.Parent).SelectedTab.Controls[0]; }
        }

        /// <summary>Writes the file into the host's folder and opens it in an editor.</summary>
        internal TextBox Open(string fileName, string text)
        {
            File.WriteAllText(Path.Combine(Folder, fileName), text);
            Ide.OpenDocument(Path.Combine(Folder, fileName));
            return Editor;
        }

        /// <summary>Opens the menu as a user does, and gives its item of that name.</summary>
        internal static ToolStripItem MenuItem(ContextMenuStrip menu, Control owner, string name)
        {
            menu.Show(owner, Point.Empty);
            ToolStripItem item = menu.Items[name];
            menu.Close();
            return item;
        }

        public void Dispose()
        {
            Ide.Close();
            Ide.Dispose();
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
