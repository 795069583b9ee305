// Stand-in for Visual Studio's EnvDTE automation types (the host program is not rebuilt): only the members that
// the add-in calls, each doing its plain work on the stand-in's windows, documents, solution and commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using VisualStudio;

namespace EnvDTE
{
    public enum vsCommandStatusTextWanted
    {
        vsCommandStatusTextWantedNone = 0
    }

    [Flags]
    public enum vsCommandStatus
    {
        vsCommandStatusSupported = 1,
        vsCommandStatusEnabled = 2,
        vsCommandStatusInvisible = 16
    }

    public enum vsCommandExecOption
    {
        vsCommandExecOptionDoDefault = 0
    }

    public enum vsSaveChanges
    {
        vsSaveChangesNo = 2
    }

    [Flags]
    public enum vsInsertFlags
    {
        vsInsertFlagsContainNewText = 4,
        vsInsertFlagsInsertAtEnd = 16
    }

    public static class Constants
    {
        public const string vsWindowKindOutput = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}";
        public const string vsViewKindCode = "{7651A701-06E5-11D1-8EBD-00A0C90F26EA}";
    }

    public interface IDTCommandTarget
    {
        void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText);
        void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled);
    }

    public interface IDTToolsOptionsPage
    {
        void GetProperties(ref object PropertiesObject);
        void OnAfterCreated(DTE DTEObject);
        void OnCancel();
        void OnHelp();
        void OnOK();
    }

    /// <summary>The add-in as the host knows it: its ProgID (the .AddIn file's FullClassName) and its Connect object.</summary>
    public class AddIn
    {
        internal AddIn(string progId, object connectObject)
        {
            ProgID = progId;
            Object = connectObject;
        }

        public string ProgID { get; private set; }

        public object Object { get; private set; }
    }

    public class DTE
    {
        internal readonly MainForm Ide;

        internal DTE(MainForm ide)
        {
            Ide = ide;
            Commands = new Commands2();
            // Only these three bars exist here, so indexing CommandBars with any other name throws
            // an ArgumentException, while Visual Studio holds many more bars.
            CommandBars = new _CommandBars("Tools", "Code Window", "Item");
            Windows = new Windows2(ide);
            Solution = new Solution2();
            Properties = new ToolsOptionsProperties(ide);
        }

        public Commands Commands { get; private set; }

        public object CommandBars { get; private set; }

        public Windows Windows { get; private set; }

        public Solution Solution { get; private set; }

        /// <summary>DTE.Properties[category, page]: the automation object of a Tools > Options page.</summary>
        public ToolsOptionsProperties Properties { get; private set; }

        public Document ActiveDocument
        {
            get { return Ide.ActiveDocument; }
        }
    }

    public class Commands
    {
        internal readonly List<Command> Items = new List<Command>();
    }

    public class Command
    {
        internal Command(AddIn addIn, string name, string buttonText, string tooltip)
        {
            AddIn = addIn;
            Name = name;
            ButtonText = buttonText;
            Tooltip = tooltip;
        }

        internal AddIn AddIn { get; private set; }

        internal string ButtonText { get; private set; }

        internal string Tooltip { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Returns this Command itself, not a new command bar control as Visual Studio does.
        /// Position counts from 1 and is clamped to the ends of the bar's list, so 0 inserts first
        /// and 99 on a two-command bar inserts last.
        /// </summary>
        public object AddControl(object Owner, int Position)
        {
            List<Command> commands = ((CommandBar)Owner).Commands;
            commands.Insert(Math.Max(0, Math.Min(Position - 1, commands.Count)), this);
            return this;
        }

        /// <summary>Asks the add-in for the command's state, as Visual Studio does before it shows a menu.</summary>
        internal vsCommandStatus QueryStatus()
        {
            vsCommandStatus status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
            object text = null;
            ((IDTCommandTarget)AddIn.Object).QueryStatus(Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            return status;
        }

        internal void Exec()
        {
            object variantIn = null;
            object variantOut = null;
            bool handled = false;
            ((IDTCommandTarget)AddIn.Object).Exec(Name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref variantIn, ref variantOut, ref handled);
        }
    }

    public class Window
    {
        private readonly TabPage page;
        private readonly TabControl area;
        private readonly MainForm ide;

        internal Window(MainForm ide, TabControl area, string caption, Control content, object automationObject)
        {
            this.ide = ide;
            this.area = area;
            content.Dock = DockStyle.Fill;
            page = new TabPage(caption);
            page.Controls.Add(content);
            page.Tag = this;
            Object = automationObject;
        }

        public object Object { get; private set; }

        public Document Document { get; internal set; }

        /// <summary>The picture that the tool window's tab shows.</summary>
        internal object TabPicture { get; private set; }

        public bool Visible
        {
            get
            {
                return page.Parent == area;
            }

            set
            {
                if (!value)
                {
                    area.TabPages.Remove(page);
                }
                else
                {
                    if (!Visible)
                    {
                        area.TabPages.Add(page);
                    }
                    area.SelectedTab = page;
                }
            }
        }

        public void Activate()
        {
            Visible = true;
            page.Controls[0].Focus();
        }

        /// <summary>
        /// SaveChanges is ignored and the tab is only removed, so no document is saved or
        /// discarded. Visible or Activate brings the same window back. Visual Studio closes the
        /// window under that option.
        /// </summary>
        public void Close(vsSaveChanges SaveChanges)
        {
            Visible = false;
        }

        public void SetTabPicture(object Picture)
        {
            TabPicture = Picture;
        }

        public void SetSelectionContainer(ref object[] Objects)
        {
            ide.PropertyGrid.SelectedObjects = Objects;
        }
    }

    public class Windows
    {
        internal readonly MainForm Ide;
        internal readonly Dictionary<string, Window> Kinds = new Dictionary<string, Window>(StringComparer.OrdinalIgnoreCase);

        internal Windows(MainForm ide)
        {
            Ide = ide;
        }

        /// <summary>
        /// Only a window-kind string is accepted, and it is matched case-insensitively. Visual
        /// Studio also takes a numeric index, which throws an InvalidCastException here, and an
        /// unknown kind throws a KeyNotFoundException.
        /// </summary>
        public Window Item(object index)
        {
            return Kinds[(string)index];
        }
    }

    public class OutputWindow
    {
        internal readonly ComboBox PaneList = new ComboBox();
        internal readonly TextBox PaneText = new TextBox();
        internal readonly Panel Control = new Panel();

        internal OutputWindow()
        {
            OutputWindowPanes = new OutputWindowPanes(this);
            PaneList.Dock = DockStyle.Top;
            PaneList.DropDownStyle = ComboBoxStyle.DropDownList;
            PaneList.SelectedIndexChanged += delegate { ShowPane(); };
            PaneText.Name = "outputText";
            PaneText.Dock = DockStyle.Fill;
            PaneText.Multiline = true;
            PaneText.ReadOnly = true;
            PaneText.MaxLength = int.MaxValue;
            PaneText.ScrollBars = ScrollBars.Both;
            Control.Controls.Add(PaneText);
            Control.Controls.Add(PaneList);
        }

        public OutputWindowPanes OutputWindowPanes { get; private set; }

        internal void ShowPane()
        {
            OutputWindowPane pane = (OutputWindowPane)PaneList.SelectedItem;
            PaneText.Text = pane == null ? string.Empty : pane.Text;
            PaneText.Select(PaneText.TextLength, 0);
            PaneText.ScrollToCaret();
        }
    }

    public class OutputWindowPanes : IEnumerable
    {
        private readonly OutputWindow window;

        internal OutputWindowPanes(OutputWindow window)
        {
            this.window = window;
        }

        public OutputWindowPane Add(string Name)
        {
            OutputWindowPane pane = new OutputWindowPane(window, Name);
            window.PaneList.Items.Add(pane);
            pane.Activate();
            return pane;
        }

        public IEnumerator GetEnumerator()
        {
            return window.PaneList.Items.GetEnumerator();
        }
    }

    public class OutputWindowPane
    {
        private readonly OutputWindow window;

        internal OutputWindowPane(OutputWindow window, string name)
        {
            this.window = window;
            Name = name;
            Text = string.Empty;
        }

        public string Name { get; private set; }

        /// <summary>All that has been written to the pane.</summary>
        internal string Text { get; private set; }

        public void Activate()
        {
            window.PaneList.SelectedItem = this;
        }

        public void OutputString(string Text)
        {
            this.Text += Text;
            if (window.PaneList.SelectedItem == this)
            {
                window.ShowPane();
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Document
    {
        internal readonly TextBox Editor;

        internal Document(string fullName, TextBox editor)
        {
            FullName = fullName;
            Editor = editor;
            Selection = new TextSelection(editor);
        }

        public string FullName { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public object Selection { get; private set; }
    }

    /// <summary>The selection in a document's editor; lines and columns count from 1.</summary>
    public class TextSelection
    {
        private readonly TextBox editor;

        internal TextSelection(TextBox editor)
        {
            this.editor = editor;
        }

        public string Text
        {
            get { return editor.SelectedText; }
        }

        public bool IsEmpty
        {
            get { return editor.SelectionLength == 0; }
        }

        /// <summary>
        /// CurrentLine and CurrentColumn both read SelectionStart, the lower end of the selection.
        /// Visual Studio reports the active point, which after an extending move can be the other
        /// end.
        /// </summary>
        public int CurrentLine
        {
            get { return CountLines(editor.Text, editor.SelectionStart); }
        }

        public int CurrentColumn
        {
            get { return editor.SelectionStart - (editor.SelectionStart == 0 ? -1 : editor.Text.LastIndexOf('\n', editor.SelectionStart - 1)); }
        }

        public void SelectAll()
        {
            editor.Select(0, editor.TextLength);
        }

        public void MoveTo(int Line, int Column, bool Extend)
        {
            string text = editor.Text;
            int index = 0;
            for (int line = 1; line < Line && index < text.Length; line++)
            {
                int next = text.IndexOf('\n', index);
                index = next < 0 ? text.Length : next + 1;
            }
            index = Math.Min(index + Column - 1, text.Length);
            int anchor = Extend ? editor.SelectionStart : index;
            editor.Select(Math.Min(anchor, index), Math.Abs(index - anchor));
        }

        public void EndOfDocument(bool Extend)
        {
            int anchor = Extend ? editor.SelectionStart : editor.TextLength;
            editor.Select(anchor, editor.TextLength - anchor);
        }

        /// <summary>
        /// Only InsertAtEnd and ContainNewText take effect here. Other flags that Visual Studio
        /// honours, such as InsertAtStart or the collapse flags, do nothing. With no flags, the
        /// text replaces the selection and the caret ends after it.
        /// </summary>
        public void Insert(string Text, int Flags)
        {
            if ((Flags & (int)vsInsertFlags.vsInsertFlagsInsertAtEnd) != 0)
            {
                editor.Select(editor.SelectionStart + editor.SelectionLength, 0);
            }
            int start = editor.SelectionStart;
            editor.SelectedText = Text;
            if ((Flags & (int)vsInsertFlags.vsInsertFlagsContainNewText) != 0)
            {
                editor.Select(start, editor.SelectionStart - start);
            }
        }

        private static int CountLines(string text, int end)
        {
            int lines = 1;
            for (int i = 0; i < end; i++)
            {
                if (text[i] == '\n')
                {
                    lines++;
                }
            }
            return lines;
        }
    }

    public class Solution
    {
        internal Solution()
        {
            Projects = new Projects();
            SolutionBuild = new SolutionBuild2(this);
        }

        public Projects Projects { get; private set; }

        public SolutionBuild SolutionBuild { get; private set; }

        /// <summary>
        /// Only a project's unique name matches, compared case-sensitively. Visual Studio also
        /// accepts a number from 1, which throws an InvalidCastException here.
        /// </summary>
        public Project Item(object index)
        {
            foreach (Project project in Projects)
            {
                if (project.UniqueName == (string)index)
                {
                    return project;
                }
            }
            throw new ArgumentException("No project is named " + index);
        }
    }

    public class Projects : Collection<Project>
    {
    }

    public class SolutionBuild
    {
        private readonly Solution solution;

        internal SolutionBuild(Solution solution)
        {
            this.solution = solution;
        }

        /// <summary>The unique names of the startup projects: here the first project opened.</summary>
        public object StartupProjects
        {
            get { return solution.Projects.Count == 0 ? null : new string[] { solution.Projects[0].UniqueName }; }
        }
    }

    public class Project
    {
        internal Project(MainForm ide, string fullName)
        {
            FullName = fullName;
            ProjectItems = new ProjectItems(ide, this);
        }

        public string FullName { get; private set; }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(FullName); }
        }

        public string UniqueName
        {
            get { return Path.GetFileName(FullName); }
        }

        public ProjectItems ProjectItems { get; private set; }
    }

    /// <summary>The files in the project's folder.</summary>
    public class ProjectItems : IEnumerable
    {
        private readonly List<ProjectItem> items = new List<ProjectItem>();
        private readonly MainForm ide;
        private readonly Project project;

        internal ProjectItems(MainForm ide, Project project)
        {
            this.ide = ide;
            this.project = project;
            // The items are the top-level files found in the project's folder, not the items that
            // the project file lists as in Visual Studio. Subfolders and their files never appear,
            // and files kept outside the folder are missed.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(project.FullName)))
            {
                if (file != project.FullName)
                {
                    items.Add(new ProjectItem(ide, file));
                }
            }
            items.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
        }

        /// <summary>Creates the file Name in the project's folder from the template FileName and opens it.</summary>
        public ProjectItem AddFromTemplate(string FileName, string Name)
        {
            string path = Path.Combine(Path.GetDirectoryName(project.FullName), Name);
            File.Copy(FileName, path);
            ProjectItem item = new ProjectItem(ide, path);
            items.Add(item);
            ide.ShowSolution();
            item.Open(null);
            return item;
        }

        /// <summary>
        /// An unknown name gives null here, while Visual Studio throws an ArgumentException. A
        /// numeric index, which Visual Studio also accepts, throws an InvalidCastException inside
        /// the search.
        /// </summary>
        public ProjectItem Item(object index)
        {
            return items.Find(item => item.Name == (string)index);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ProjectItem
    {
        private readonly MainForm ide;
        private readonly string path;

        internal ProjectItem(MainForm ide, string path)
        {
            this.ide = ide;
            this.path = path;
        }

        public string Name
        {
            get { return Path.GetFileName(path); }
        }

        public Document Document
        {
            get { return ide.FindDocument(path); }
        }

        /// <summary>
        /// ViewKind is ignored, so any open document for the file counts, whereas Visual Studio
        /// checks whether the file is open in that view.
        /// </summary>
        public bool get_IsOpen(string ViewKind)
        {
            return Document != null;
        }

        /// <summary>
        /// ViewKind is ignored here, unlike in Visual Studio, which opens the file in the view it
        /// names.
        /// </summary>
        public Window Open(string ViewKind)
        {
            return ide.OpenDocument(path);
        }
    }

    public class UIHierarchy
    {
        private readonly TreeView tree;

        internal UIHierarchy(TreeView tree)
        {
            this.tree = tree;
        }

        /// <summary>
        /// Holds at most one item, since only the tree's single selected node is read, whereas
        /// Visual Studio's SelectedItems can hold several.
        /// </summary>
        public object SelectedItems
        {
            get
            {
                TreeNode node = tree.SelectedNode;
                return node == null ? new UIHierarchyItem[0] : new UIHierarchyItem[] { new UIHierarchyItem(node.Text, node.Tag) };
            }
        }
    }

    public class UIHierarchyItem
    {
        internal UIHierarchyItem(string name, object item)
        {
            Name = name;
            Object = item;
        }

        public string Name { get; private set; }

        public object Object { get; private set; }
    }

    /// <summary>DTE.Properties: indexed by the category and page names of a Tools > Options page.</summary>
    public class ToolsOptionsProperties
    {
        private readonly MainForm ide;

        internal ToolsOptionsProperties(MainForm ide)
        {
            this.ide = ide;
        }

        public Properties this[string Category, string PageName]
        {
            get
            {
                object automationObject = null;
                ide.FindOptionsPage(Category, PageName).Page.GetProperties(ref automationObject);
                return new Properties(automationObject);
            }
        }
    }

    public class Properties
    {
        private readonly object automationObject;

        internal Properties(object automationObject)
        {
            this.automationObject = automationObject;
        }

        public Property Item(object index)
        {
            PropertyInfo property = automationObject.GetType().GetProperty((string)index);
            if (property == null)
            {
                throw new ArgumentException("No property is named " + index);
            }
            return new Property(automationObject, property);
        }
    }

    public class Property
    {
        private readonly object automationObject;
        private readonly PropertyInfo property;

        internal Property(object automationObject, PropertyInfo property)
        {
            this.automationObject = automationObject;
            this.property = property;
        }

        public object Value
        {
            get { return property.GetValue(automationObject, null); }
            set { property.SetValue(automationObject, value, null); }
        }
    }
}
