// Stand-in for Visual Studio's EnvDTE80 automation types (the host program is not rebuilt): only the members
// that the add-in calls.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using VisualStudio;

namespace EnvDTE80
{
    public enum vsCommandStyle
    {
        vsCommandStylePictAndText = 3
    }

    public enum vsCommandControlType
    {
        vsCommandControlTypeButton = 2
    }

    public class DTE2 : DTE
    {
        internal DTE2(MainForm ide)
            : base(ide)
        {
            ToolWindows = new ToolWindows(ide);
        }

        public ToolWindows ToolWindows { get; private set; }
    }

    public class ToolWindows
    {
        internal ToolWindows(MainForm ide)
        {
            SolutionExplorer = new UIHierarchy(ide.SolutionTree);
        }

        public UIHierarchy SolutionExplorer { get; private set; }
    }

    public class Commands2 : Commands
    {
        /// <summary>Records the command "ProgID.Name"; a name that is taken already is refused, as Visual Studio does.</summary>
        public Command AddNamedCommand2(AddIn AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton, object Bitmap, ref object[] ContextUIGUIDs, int vsCommandStatusValue, int CommandStyleFlags, vsCommandControlType ControlType)
        {
            string fullName = AddInInstance.ProgID + "." + Name;
            if (Items.Exists(command => command.Name == fullName))
            {
                throw new ArgumentException("A command named " + fullName + " exists already.");
            }
            Command added = new Command(AddInInstance, fullName, ButtonText, Tooltip);
            Items.Add(added);
            return added;
        }
    }

    public class Windows2 : Windows
    {
        internal Windows2(MainForm ide)
            : base(ide)
        {
        }

        /// <summary>Creates the control Class from the assembly at Assembly and hosts it in a tool window.</summary>
        public Window CreateToolWindow2(AddIn Addin, string Assembly, string Class, string Caption, string GuidPosition, ref object ControlObject)
        {
            Control control = (Control)System.Reflection.Assembly.LoadFrom(Assembly).CreateInstance(Class);
            ControlObject = control;
            Window window = Ide.AddToolWindow(Caption, control, control);
            Kinds[GuidPosition] = window;
            return window;
        }
    }

    public class Window2 : Window
    {
        internal Window2(MainForm ide, TabControl area, string caption, Control content, object automationObject)
            : base(ide, area, caption, content, automationObject)
        {
        }
    }

    public class Solution2 : Solution
    {
        /// <summary>The path of the item template TemplateName among the stand-in's ItemTemplates.</summary>
        public string GetProjectItemTemplate(string TemplateName, string Language)
        {
            return Path.Combine(MainForm.ProductDir, "ItemTemplates", Path.ChangeExtension(TemplateName, ".xml"));
        }
    }

    public class SolutionBuild2 : SolutionBuild
    {
        internal SolutionBuild2(Solution solution)
            : base(solution)
        {
        }
    }
}
