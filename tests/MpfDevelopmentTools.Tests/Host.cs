using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ConfigServer;
using Mono.Data.Sqlite;
using VisualStudio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MpfDevelopmentTools.Tests
{
    /// <summary>The Visual Studio stand-in with the add-in loaded from its .AddIn file, and a configuration server of its own.</summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// Greet and Format call each other, which the call tree tests rely on; the two schemas are
        /// what the delete tests count.
        /// </summary>
        internal const string Namespaces =
            "<namespaces>" +
            "<namespace name='Provider' version='1' providerSource='Provider.dll' description='A provider'><procedure name='Write' /></namespace>" +
            "<namespace name='Sample' version='1' description='Samples'>" +
            "<schema name='GreetIn'><xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='executeData'><xs:complexType><xs:sequence>" +
            "<xs:element name='name' type='xs:string' /><xs:element name='count' type='xs:int' /></xs:sequence></xs:complexType></xs:element></xs:schema></schema>" +
            "<schema name='GreetOut'><xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='data' type='xs:string' /></xs:schema></schema>" +
            "<procedure name='Greet' description='Greets' inputSchema='GreetIn' outputSchema='GreetOut'>" +
            "<execute namespace='Sample' procedure='Format'><before source='data' destination='executeData' mode='merge' /></execute></procedure>" +
            "<procedure name='Format' description='Formats'><try><execute namespace='Provider' procedure='Write' /></try>" +
            "<execute namespace='Sample' procedure='Greet' /></procedure>" +
            "</namespace></namespaces>";

        /// <summary>
        /// Each host gets its own folder and database file, so one test's data never reaches
        /// another.
        /// </summary>
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "mpf-" + Guid.NewGuid().ToString("N"));
        internal readonly TdsServer Server;
        internal readonly MainForm Ide;

        internal Host()
        {
            Directory.CreateDirectory(Folder);
            // The database file is the one Sql opens; "Default" is the site the explorer tests
            // expect.
            Server = new TdsServer(0, Path.Combine(Folder, "MPFConfig.db"), "MPFConfig", "Default");
            Server.Start();
            Ide = new MainForm();
            Ide.Show();
            // The .AddIn file is looked up beside the test assembly.
            Ide.LoadAddIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Provisioning.Sdk.Addin.AddIn"));
            // Lets messages queued while the add-in loaded run before a test looks for its
            // windows.
            Application.DoEvents();
        }

        /// <summary>The text of the Output window's active pane.</summary>
        internal string Output
        {
            get { return Find<TextBox>("outputText").Text; }
        }

        /// <summary>The editor of the active document.</summary>
        internal TextBox Editor
        {
            // Any editor leads to the TabControl; its selected tab holds the active one. At least
            // one document must be open, or this throws.
            get { return (TextBox)((TabControl)Find<TextBox>("editor").Parent.Parent).SelectedTab.Controls[0]; }
        }

        internal static T Find<T>(Control root, string name = null) where T : Control
        {
            // Depth first, the first match wins; null when nothing matches, and a null name
            // matches any control.
            return Controls<T>(root).Find(control => name == null || control.Name == name);
        }

        internal T Find<T>(string name = null) where T : Control
        {
            return Find<T>(Ide, name);
        }

        /// <summary>Writes the file into the host's folder and opens it in an editor.</summary>
        internal TextBox Open(string fileName, string text)
        {
            File.WriteAllText(Path.Combine(Folder, fileName), text);
            Ide.OpenDocument(Path.Combine(Folder, fileName));
            // The document just opened is taken to be the active one.
            return Editor;
        }

        /// <summary>Opens the menu as a user does, and gives its item of that name.</summary>
        internal static ToolStripItem MenuItem(ContextMenuStrip menu, Control owner, string name)
        {
            // Shown so the menu's opening handlers run before the item is read; the item stays
            // usable after Close.
            menu.Show(owner, Point.Empty);
            ToolStripItem item = menu.Items[name];
            menu.Close();
            return item;
        }

        /// <summary>Runs a command of the code window's context menu on the active document.</summary>
        internal void RunCodeWindowCommand(string command)
        {
            TextBox editor = Editor;
            MenuItem(editor.ContextMenuStrip, editor, "Microsoft.Provisioning.Sdk.Addin.Connect." + command).PerformClick();
        }

        /// <summary>Registers the namespaces from a document in the code window.</summary>
        internal void Register(string namespaces)
        {
            Open("Namespaces.xml", namespaces);
            RunCodeWindowCommand("RegisterMpfNamespace");
        }

        /// <summary>Selects a node as a click does; with the right button its context menu opens.</summary>
        internal static void Click(TreeView tree, TreeNode node, MouseButtons button)
        {
            // Set first, as raising the mouse handlers directly selects nothing.
            tree.SelectedNode = node;
            PressAndRelease(tree, node, button, 1);
        }

        /// <summary>The second press and release of a double click on a node, then its double click.</summary>
        internal static void DoubleClick(TreeView tree, TreeNode node)
        {
            // The press and release carry a click count of 2, and the same arguments go to the
            // double click.
            Raise(tree, "OnMouseDoubleClick", PressAndRelease(tree, node, MouseButtons.Left, 2));
        }

        /// <summary>Presses and releases the button on the node, the press being the click'th of a series.</summary>
        private static MouseEventArgs PressAndRelease(TreeView tree, TreeNode node, MouseButtons button, int clicks)
        {
            // A node inside a collapsed parent has no real bounds until it is made visible.
            node.EnsureVisible();
            Rectangle bounds = node.Bounds;
            // Two pixels into the node's rectangle, so the point falls on the node: a node at (20,
            // 36) is hit at (22, 38).
            MouseEventArgs e = new MouseEventArgs(button, clicks, bounds.X + 2, bounds.Y + 2, 0);
            Raise(tree, "OnMouseDown", e);
            Raise(tree, "OnMouseUp", e);
            return e;
        }

        /// <summary>The context menu that a control keeps in a field.</summary>
        internal static ContextMenuStrip Menu(Control control, string field)
        {
            // GetField on a type does not return private fields declared on its base types, so
            // each type is tried in turn.
            for (Type type = control.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo menu = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                if (menu != null)
                {
                    return (ContextMenuStrip)menu.GetValue(control);
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the action while a timer answers each modal dialog that comes on top with the next answer (a dialog
        /// left without one is closed); gives each dialog's caption and message.
        /// </summary>
        internal static List<string> Answering(Action action, params Action<Form>[] answers)
        {
            List<string> dialogs = new List<string>();
            Form answered = null;
            using (Timer timer = new Timer())
            {
                // Polled every 100 ms. The timer ticks only while messages are pumped, which is
                // inside the modal dialog's loop while the action runs.
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    Form top = null;
                    // A copy, so forms opening or closing don't change the collection during the
                    // loop.
                    foreach (Form form in new ArrayList(Application.OpenForms))
                    {
                        // The last visible modal form in the list is taken as the one on top.
                        if (form.Modal && form.Visible)
                        {
                            top = form;
                        }
                    }
                    // The answer runs later, so the dialog is still open on the next ticks;
                    // answered keeps it from being answered twice.
                    if (top != null && top != answered)
                    {
                        answered = top;
                        // Only message box forms have this field; any other dialog gives an empty
                        // message.
                        FieldInfo message = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        dialogs.Add(top.Text + ": " + (message == null ? string.Empty : message.GetValue(top)));
                        // The nth dialog gets answers[n - 1]: with two answers, a third dialog is
                        // closed.
                        Action<Form> answer = dialogs.Count <= answers.Length ? answers[dialogs.Count - 1] : (Action<Form>)(form => form.Close());
                        // Posted, so the answer runs from the dialog's own message loop after this
                        // tick returns.
                        top.BeginInvoke(answer, top);
                    }
                };
                timer.Start();
                action();
            }
            return dialogs;
        }

        /// <summary>An answer that clicks the dialog's button of that name or text.</summary>
        internal static Action<Form> Press(string button)
        {
            return form =>
            {
                foreach (Button candidate in Controls<Button>(form))
                {
                    if (candidate.Name == button || candidate.Text == button)
                    {
                        candidate.PerformClick();
                        return;
                    }
                }
                throw new ArgumentException("No button " + button);
            };
        }

        internal static List<T> Controls<T>(Control root) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control child in root.Controls)
            {
                if (child is T)
                {
                    found.Add((T)child);
                }
                // Searches every child whether or not it matched, a parent before its descendants.
                found.AddRange(Controls<T>(child));
            }
            return found;
        }

        /// <summary>Runs SQL on the configuration database's file; gives the first value.</summary>
        internal object Sql(string sql)
        {
            // Opens the database file directly, apart from the server.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, "MPFConfig.db")))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                // COUNT gives a long; a statement that returns no rows gives null.
                return command.ExecuteScalar();
            }
        }

        private static void Raise(Control control, string method, MouseEventArgs e)
        {
            // The mouse handlers are protected, so they are reached by reflection instead of real
            // mouse input.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        public void Dispose()
        {
            // The IDE closes first, the folder goes last, after the server that holds its database
            // file.
            Ide.Close();
            Ide.Dispose();
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
