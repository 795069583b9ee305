// The Visual Studio stand-in's main window (the host program is not rebuilt): it loads an add-in from its .AddIn
// file and hosts it as Visual Studio does, with menus built from the command bars, XML documents, a Solution
// Explorer, the Output and Properties windows, the add-in's tool windows and Tools > Options.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;

namespace VisualStudio
{
    public class MainForm : Form
    {
        /// <summary>The stand-in's install folder, which Visual Studio's registry names as its ProductDir.</summary>
        internal static readonly string ProductDir = AppDomain.CurrentDomain.BaseDirectory;

        internal readonly TreeView SolutionTree = new TreeView();
        internal readonly PropertyGrid PropertyGrid = new PropertyGrid();

        private readonly TabControl documents = new TabControl();
        private readonly TabControl[] toolAreas;
        private readonly ContextMenuStrip codeWindowMenu = new ContextMenuStrip();
        private readonly ContextMenuStrip itemMenu = new ContextMenuStrip();
        private readonly List<Window> documentWindows = new List<Window>();
        private readonly List<OptionsPageEntry> optionsPages = new List<OptionsPageEntry>();
        private readonly List<IDTExtensibility2> addIns = new List<IDTExtensibility2>();
        private int toolWindowCount;

        public MainForm()
        {
            Text = "Microsoft Visual Studio (stand-in)";
            ClientSize = new Size(1280, 800);
            DTE = new DTE2(this);

            TabControl leftTop = new TabControl();
            TabControl leftBottom = new TabControl();
            TabControl rightTop = new TabControl();
            TabControl rightBottom = new TabControl();
            TabControl bottom = new TabControl();
            toolAreas = new TabControl[] { leftBottom, rightTop, bottom, rightBottom };

            documents.Dock = DockStyle.Fill;
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 230;
            Controls.Add(documents);
            Controls.Add(bottom);
            Controls.Add(Column(DockStyle.Right, rightTop, rightBottom));
            Controls.Add(Column(DockStyle.Left, leftTop, leftBottom));
            Controls.Add(CreateMenu());

            SolutionTree.Name = "solutionTree";
            SolutionTree.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e) { SolutionTree.SelectedNode = e.Node; };
            SolutionTree.NodeMouseDoubleClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Node.Tag is ProjectItem)
                {
                    ((ProjectItem)e.Node.Tag).Open(null);
                }
            };
            SolutionTree.ContextMenuStrip = itemMenu;
            itemMenu.Opening += delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                FillCommandMenu(itemMenu.Items, "Item");
                // The item menu stays shut on a project node, where Visual Studio would show its
                // Project command bar instead.
                e.Cancel = !(SolutionTree.SelectedNode != null && SolutionTree.SelectedNode.Tag is ProjectItem) || itemMenu.Items.Count == 0;
            };
            codeWindowMenu.Opening += delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                FillCommandMenu(codeWindowMenu.Items, "Code Window");
                e.Cancel = codeWindowMenu.Items.Count == 0;
            };

            // a tool window's tab closes from its context menu
            ContextMenuStrip tabMenu = new ContextMenuStrip();
            Window tabWindow = null;
            tabMenu.Items.Add("Close", null, delegate { tabWindow.Close(vsSaveChanges.vsSaveChangesNo); });
            tabMenu.Opening += delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                TabControl area = (TabControl)tabMenu.SourceControl;
                Point at = area.PointToClient(Control.MousePosition);
                tabWindow = null;
                for (int i = 0; i < area.TabCount; i++)
                {
                    if (area.GetTabRect(i).Contains(at))
                    {
                        tabWindow = (Window)area.TabPages[i].Tag;
                    }
                }
                e.Cancel = tabWindow == null || !(tabWindow.Object is Control);
            };
            foreach (TabControl area in toolAreas)
            {
                area.ContextMenuStrip = tabMenu;
            }

            new Window2(this, leftTop, "Solution Explorer", SolutionTree, null).Visible = true;
            new Window2(this, rightBottom, "Properties", PropertyGrid, null).Visible = true;
            OutputWindow output = new OutputWindow();
            Window outputWindow = new Window2(this, bottom, "Output", output.Control, output);
            DTE.Windows.Kinds[EnvDTE.Constants.vsWindowKindOutput] = outputWindow;
            outputWindow.Visible = true;

            Install();
        }

        public DTE2 DTE { get; private set; }

        internal Document ActiveDocument
        {
            get
            {
                TabPage page = documents.SelectedTab;
                return page == null ? null : ((Window)page.Tag).Document;
            }
        }

        /// <summary>Reads an .AddIn file, creates the add-in that it names and connects it as Visual Studio does.</summary>
        public AddIn LoadAddIn(string addInFile)
        {
            XmlDocument registration = new XmlDocument();
            registration.Load(addInFile);
            XmlNamespaceManager ns = new XmlNamespaceManager(registration.NameTable);
            ns.AddNamespace("vs", "http://schemas.microsoft.com/AutomationExtensibility");
            string folder = Path.GetDirectoryName(Path.GetFullPath(addInFile));

            // the add-in's own assemblies are found in its folder
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs e)
            {
                string path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };

            foreach (XmlElement subCategory in registration.SelectNodes("/vs:Extensibility/vs:ToolsOptionsPage/vs:Category/vs:SubCategory", ns))
            {
                optionsPages.Add(new OptionsPageEntry(
                    ((XmlElement)subCategory.ParentNode).GetAttribute("Name"),
                    subCategory.GetAttribute("Name"),
                    Path.Combine(folder, subCategory["Assembly"].InnerText),
                    subCategory["FullClassName"].InnerText));
            }

            XmlElement addInElement = (XmlElement)registration.SelectSingleNode("/vs:Extensibility/vs:Addin", ns);
            string className = addInElement["FullClassName"].InnerText;
            object connect = Assembly.LoadFrom(Path.Combine(folder, addInElement["Assembly"].InnerText)).CreateInstance(className);
            AddIn addIn = new AddIn(className, connect);
            IDTExtensibility2 extensibility = (IDTExtensibility2)connect;
            Array custom = new object[0];
            // Both connect modes are passed on every load, so an add-in's command setup runs at
            // each start here. Visual Studio calls OnConnection with ext_cm_UISetup only the first
            // time an add-in is loaded after it is installed.
            extensibility.OnConnection(DTE, ext_ConnectMode.ext_cm_UISetup, addIn, ref custom);
            extensibility.OnConnection(DTE, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
            extensibility.OnStartupComplete(ref custom);
            addIns.Add(extensibility);
            return addIn;
        }

        /// <summary>Makes the project file the solution's (startup) project and lists it in the Solution Explorer.</summary>
        public void OpenProject(string projectFile)
        {
            DTE.Solution.Projects.Add(new Project(this, Path.GetFullPath(projectFile)));
            ShowSolution();
        }

        /// <summary>Opens the file in a document editor, or activates the editor that has it open.</summary>
        public Window OpenDocument(string path)
        {
            path = Path.GetFullPath(path);
            Window window = FindDocumentWindow(path);
            if (window == null)
            {
                // A document opens in a plain TextBox, without the syntax colouring, IntelliSense
                // or multi-level undo of Visual Studio's XML editor.
                TextBox editor = new TextBox();
                editor.Name = "editor";
                editor.Multiline = true;
                editor.AcceptsReturn = true;
                editor.AcceptsTab = true;
                editor.WordWrap = false;
                editor.ScrollBars = ScrollBars.Both;
                editor.MaxLength = int.MaxValue;
                editor.Font = new Font(FontFamily.GenericMonospace, 9f);
                editor.Text = File.ReadAllText(path);
                editor.ContextMenu = null;
                editor.ContextMenuStrip = codeWindowMenu;
                editor.AllowDrop = true;
                editor.DragEnter += delegate(object sender, DragEventArgs e)
                {
                    e.Effect = e.Data.GetDataPresent(DataFormats.Text) ? DragDropEffects.Copy : DragDropEffects.None;
                };
                editor.DragDrop += delegate(object sender, DragEventArgs e) { editor.SelectedText = (string)e.Data.GetData(DataFormats.Text); };
                Document document = new Document(path, editor);
                window = new Window2(this, documents, document.Name, editor, document);
                window.Document = document;
                documentWindows.Add(window);
            }
            window.Activate();
            return window;
        }

        /// <summary>Shows Tools > Options with each page that the add-ins register; OK or Cancel is passed on to them.</summary>
        public void ShowOptions()
        {
            using (Form dialog = new Form())
            {
                dialog.Name = "optionsDialog";
                dialog.Text = "Options";
                dialog.ClientSize = new Size(560, 400);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                TabControl tabs = new TabControl();
                tabs.SetBounds(8, 8, 544, 350);
                List<IDTToolsOptionsPage> pages = new List<IDTToolsOptionsPage>();
                foreach (OptionsPageEntry entry in optionsPages)
                {
                    IDTToolsOptionsPage page = entry.Create();
                    page.OnAfterCreated(DTE);
                    pages.Add(page);
                    // Each page gets a tab named "Category > SubCategory", whereas Visual Studio
                    // lists options pages in a tree.
                    TabPage tab = new TabPage(entry.Category + " > " + entry.SubCategory);
                    ((Control)page).Dock = DockStyle.Fill;
                    tab.Controls.Add((Control)page);
                    tabs.TabPages.Add(tab);
                }
                Button ok = new Button();
                ok.Name = "okButton";
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(396, 366, 75, 25);
                Button cancel = new Button();
                cancel.Name = "cancelButton";
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(477, 366, 75, 25);
                dialog.Controls.AddRange(new Control[] { tabs, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;

                bool accepted = dialog.ShowDialog(this) == DialogResult.OK;
                foreach (IDTToolsOptionsPage page in pages)
                {
                    if (accepted)
                    {
                        page.OnOK();
                    }
                    else
                    {
                        page.OnCancel();
                    }
                }
            }
        }

        internal Window AddToolWindow(string caption, Control content, object automationObject)
        {
            // Each new tool window goes to the next of the four areas in turn, whereas Visual
            // Studio places it by the position GUID passed to CreateToolWindow2.
            return new Window2(this, toolAreas[toolWindowCount++ % toolAreas.Length], caption, content, automationObject);
        }

        internal Document FindDocument(string path)
        {
            Window window = FindDocumentWindow(Path.GetFullPath(path));
            return window == null ? null : window.Document;
        }

        private Window FindDocumentWindow(string fullPath)
        {
            return documentWindows.Find(w => w.Document.FullName == fullPath);
        }

        internal OptionsPageEntry FindOptionsPage(string category, string subCategory)
        {
            OptionsPageEntry found = optionsPages.Find(entry => entry.Category == category && entry.SubCategory == subCategory);
            if (found == null)
            {
                throw new ArgumentException("No options page is named " + category + " > " + subCategory);
            }
            return found;
        }

        internal void ShowSolution()
        {
            // Only projects and their top-level items are listed, without the solution node or the
            // folders and nested items that Visual Studio's Solution Explorer shows.
            SolutionTree.Nodes.Clear();
            foreach (Project project in DTE.Solution.Projects)
            {
                TreeNode projectNode = SolutionTree.Nodes.Add(project.Name);
                projectNode.Tag = project;
                foreach (ProjectItem item in project.ProjectItems)
                {
                    projectNode.Nodes.Add(item.Name, item.Name).Tag = item;
                }
                projectNode.Expand();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            Array custom = new object[0];
            foreach (IDTExtensibility2 addIn in addIns)
            {
                addIn.OnBeginShutdown(ref custom);
                addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            }
            addIns.Clear();
        }

        /// <summary>Visual Studio's install as add-ins read it: its ProductDir and the XSLT schema under it.</summary>
        private static void Install()
        {
            using (RegistryKey setup = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0\Setup\VS"))
            {
                setup.SetValue("ProductDir", ProductDir);
            }
            string xsltSchema = Path.Combine(ProductDir, "xml\\schemas\\xslt.xsd");
            if (!File.Exists(xsltSchema))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(xsltSchema));
                File.Copy(Path.Combine(ProductDir, "xslt.xsd"), xsltSchema);
            }
        }

        private static Panel Column(DockStyle side, Control top, Control rest)
        {
            Panel column = new Panel();
            column.Dock = side;
            column.Width = 300;
            top.Dock = DockStyle.Top;
            top.Height = 330;
            rest.Dock = DockStyle.Fill;
            column.Controls.Add(rest);
            column.Controls.Add(top);
            return column;
        }

        private MenuStrip CreateMenu()
        {
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open File...", null, delegate
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        OpenDocument(dialog.FileName);
                    }
                }
            });
            file.DropDownItems.Add("E&xit", null, delegate { Close(); });
            ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
            tools.Name = "toolsMenu";
            tools.DropDownItems.Add("&Options...");
            tools.DropDownOpening += delegate
            {
                FillCommandMenu(tools.DropDownItems, "Tools");
                tools.DropDownItems.Add(new ToolStripSeparator());
                tools.DropDownItems.Add("&Options...", null, delegate { ShowOptions(); }).Name = "optionsMenuItem";
            };
            menu.Items.Add(file);
            menu.Items.Add(tools);
            return menu;
        }

        /// <summary>Lists the commands of a command bar, each in the state that its add-in gives it; a click runs it.</summary>
        private void FillCommandMenu(ToolStripItemCollection items, string barName)
        {
            items.Clear();
            foreach (Command command in ((_CommandBars)DTE.CommandBars)[barName].Commands)
            {
                Command target = command;
                ToolStripMenuItem item = new ToolStripMenuItem(command.ButtonText, null, delegate { target.Exec(); });
                item.Name = command.Name;
                item.ToolTipText = command.Tooltip;
                vsCommandStatus status = command.QueryStatus();
                item.Available = (status & vsCommandStatus.vsCommandStatusInvisible) == 0;
                item.Enabled = (status & vsCommandStatus.vsCommandStatusEnabled) != 0;
                items.Add(item);
            }
        }

        internal sealed class OptionsPageEntry
        {
            private readonly string assemblyPath;
            private readonly string className;
            private IDTToolsOptionsPage page;

            internal OptionsPageEntry(string category, string subCategory, string assemblyPath, string className)
            {
                Category = category;
                SubCategory = subCategory;
                this.assemblyPath = assemblyPath;
                this.className = className;
            }

            internal string Category { get; private set; }

            internal string SubCategory { get; private set; }

            /// <summary>The page that answers DTE.Properties.</summary>
            internal IDTToolsOptionsPage Page
            {
                get { return page ?? (page = Create()); }
            }

            internal IDTToolsOptionsPage Create()
            {
                return (IDTToolsOptionsPage)Assembly.LoadFrom(assemblyPath).CreateInstance(className);
            }
        }
    }
}
