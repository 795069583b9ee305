/*
 * Hosts a Visual Studio add-in for MPF development. When the host calls OnConnection in UI setup
 * mode, it registers named commands on the Tools menu, the code window context menu and the
 * Solution Explorer item context menu. At startup it creates an "MPF Output" pane and four tool
 * windows, and wires their events to handlers here so that a selection in one window updates the
 * others and request traffic is echoed to the pane. QueryStatus decides when each command is
 * visible, and Exec routes it to a handler that reads the whole XML document text and either
 * registers a namespace or submits a request. CustomTypeDescriptor answers ICustomTypeDescriptor
 * from the runtime type's own metadata.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Provisioning.Sdk.Addin.Properties;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public partial class Connect : IDTExtensibility2, IDTCommandTarget
    {
        /// <summary>
        /// Root automation object cast in OnConnection. QueryStatus, every command handler and
        /// CreateCustomOutputWindowPane read through it, so OnConnection must run before any of
        /// them.
        /// </summary>
        private DTE2 applicationObject;
        /// <summary>
        /// Add-in identity passed as the owner to every AddNamedCommand2 and CreateToolWindow2
        /// call.
        /// </summary>
        private EnvDTE.AddIn addInInstance;

        /// <summary>
        ///   Implements the constructor for the Add-in object.
        ///   Place your constructor code within this method.
        /// </summary>
        public Connect()
        {
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface.
        /// Receives notification that the Add-in is being loaded.</summary>
        /// <param term='Application'>
        ///   Root object of the host application.
        /// </param>
        /// <param term='ConnectMode'>
        ///   Describes how the Add-in is being loaded.
        /// </param>
        /// <param term='AddInInst'>
        ///   Object representing this Add-in.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object Application, ext_ConnectMode ConnectMode,
                                 object AddInInst, ref System.Array custom)
        {
            // Both casts throw InvalidCastException if the host passes other types. They run for
            // every connect mode, so the fields are set before any branch below uses them.
            applicationObject = (DTE2)Application;
            addInInstance = (EnvDTE.AddIn)AddInInst;
            // In UI setup mode only commands and command bar controls are created, not tool
            // windows. The output pane is created before the commands so that it exists in this
            // mode as well.
            if (ConnectMode == ext_ConnectMode.ext_cm_UISetup)
            {
                // Starts as an empty array and is passed by ref to each AddNamedCommand2 call. The
                // Tools menu and Solution Explorer helpers return it and it is reassigned here;
                // the code window helper returns nothing, so whatever it does to its copy is not
                // seen here.
                object[] contextGUIDS = new object[] { };
                Commands2 commands = (Commands2)applicationObject.Commands;

                // this object holds our custom output window
                CreateCustomOutputWindowPane();

                // When run, the Add-in sets the AddIn to available state. For more info, 
                // see the Add-in Wizard help. This code creates and places a CommandBar on the 
                // Tools menu.
                contextGUIDS = CreateToolsMenuCommands(contextGUIDS, commands);

                // create commands that appear on the code window context menu's
                AddCodeWindowContextCommands(commands, contextGUIDS);

                // create commands that appear on the solution explorer context menu's
                contextGUIDS = AddSolutionExplorerContextCommands(contextGUIDS, commands);
            }

            // Tool windows are built whether the add-in loads with the IDE or is loaded later.
            // CreateCustomOutputWindowPane runs again here, but its null check keeps an existing
            // pane, so calling it in both modes creates at most one pane per instance.
            if (ConnectMode == ext_ConnectMode.ext_cm_Startup || ConnectMode == ext_ConnectMode.ext_cm_AfterStartup)
            {
                // get the assembly
                Assembly asm = Assembly.GetExecutingAssembly();

                // The Windows2 cast is needed because CreateToolWindow2 is only on the newer
                // interface. The same instance is handed to all four create helpers below.
                Windows2 windows2 = (Windows2)applicationObject.Windows;

                // this object holds our custom output window
                CreateCustomOutputWindowPane();

                // create the namespace explorer window
                CreateNamespaceExplorerToolWindow(Application, windows2, asm);

                // create the procedure browser window
                CreateProcedureBrowserToolWindow(Application, windows2, asm);

                // create the content browser tool window
                CreateContentBrowserToolWindow(windows2, asm);

                // create the find procedure usage tool window
                CreateFindProcedureUsageToolWindow(Application, windows2, asm);
            }
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface.
        /// Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='RemoveMode'>
        ///   Describes how the Add-in is being unloaded.
        /// </param>
        /// <param term='custom'>
        ///   Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref System.Array custom)
        {
            // Closes the tool windows on unload. The same call is made in OnBeginShutdown, so the
            // windows are closed on either path.
            CloseAllToolWindows();
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        /// Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>
        ///   Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface.
        /// Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>
        ///   Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
        /// Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>
        ///   Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref System.Array custom)
        {
            // Same cleanup as OnDisconnection. Each window is closed only if its field is
            // non-null.
            CloseAllToolWindows();
        }

        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
        /// <param term='CmdName'>The name of the command to determine state for.</param>
        /// <param term='NeededText'>Text that is needed for the command.</param>
        /// <param term='StatusOption'>The state of the command in the user interface.</param>
        /// <param term='CommandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='Exec' />
        public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText)
        {
            // Status is set only when the host asks for no text. For name or status-text requests
            // StatusOption keeps whatever value the host passed in.
            if (NeededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                // The Tools menu command is always reported as enabled and supported, with no
                // condition.
                if (CmdName == "Microsoft.Provisioning.Sdk.Addin.Connect.MpfDevelopmentTools")
                {
                    StatusOption = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
                }
                else if (CmdName == "Microsoft.Provisioning.Sdk.Addin.Connect.RegisterMpfNamespace"
                      || CmdName == "Microsoft.Provisioning.Sdk.Addin.Connect.SumbitMpfRequest")
                {
                    // The test is case-insensitive and uses Contains, not EndsWith. For example,
                    // "Sites.XML" and "a.xml.bak" both show the commands, while no open document
                    // or "a.cs" hides them.
                    if (applicationObject.ActiveDocument == null || !applicationObject.ActiveDocument.Name.ToLower(CultureInfo.InvariantCulture).Contains(".xml"))
                    {
                        StatusOption = vsCommandStatus.vsCommandStatusInvisible;
                    }
                    else
                    {
                        // Supported and Enabled are distinct flags, so OR-ing them yields a status
                        // that both shows the command and makes it clickable.
                        StatusOption = vsCommandStatus.vsCommandStatusSupported
                                     | vsCommandStatus.vsCommandStatusEnabled;
                    }
                }
                else if (CmdName == "Microsoft.Provisioning.Sdk.Addin.Connect.SolnRegisterMpfNamespace")
                {
                    // Only the first selected Solution Explorer item is examined. GetValue(0)
                    // assumes at least one item is selected.
                    UIHierarchy h = applicationObject.ToolWindows.SolutionExplorer;
                    UIHierarchyItem item = (UIHierarchyItem)(((Array)h.SelectedItems).GetValue(0));
                    {
                        StatusOption = vsCommandStatus.vsCommandStatusSupported;
                        // Traced cases: "ns.xml" backed by a ProjectItem gives Supported|Enabled.
                        // "ns.xml" with any other Object stays Supported only, so the command is
                        // shown disabled. "readme.txt" gives Supported|Invisible and is hidden.
                        if (item.Name.ToLower(CultureInfo.InvariantCulture).EndsWith(".xml"))
                        {
                            if (item.Object is ProjectItem)
                            {
                                StatusOption |= vsCommandStatus.vsCommandStatusEnabled;
                            }
                        }
                        else
                        {
                            StatusOption |= vsCommandStatus.vsCommandStatusInvisible;
                        }
                    }
                }
            }
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='CmdName'>The name of the command to execute.</param>
        /// <param term='ExecuteOption'>Describes how the command should be run.</param>
        /// <param term='VariantIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='VariantOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='Handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled)
        {
            // Reset first so that unknown command names and non-default execute options report the
            // command as not handled.
            Handled = false;
            // Only the default execute option runs a command. Other options, such as prompt or
            // help requests, fall through with Handled still false.
            if (ExecuteOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                if (CmdName == "Microsoft.Provisioning.Sdk.Addin.Connect.MpfDevelopmentTools")
                {
                    // Shows and activates whichever tool windows already exist. It does not create
                    // missing ones.
                    OpenAllToolWindows();

                    Handled = true;
                }
                else if (CmdName == "Microsoft.Provisioning.Sdk.Addin.Connect.RegisterMpfNamespace")
                {
                    // Relies on QueryStatus having hidden this command when there is no active XML
                    // document, because the handler dereferences ActiveDocument directly.
                    RegisterNamespaceFromCurrentCodeWindow();
                    Handled = true;

                }
                else if (CmdName == "Microsoft.Provisioning.Sdk.Addin.Connect.SolnRegisterMpfNamespace")
                {
                    // Relies on QueryStatus enabling this command only when the selected item's
                    // Object is a ProjectItem, because the handler casts to ProjectItem without
                    // checking.
                    RegisterNamespaceFromSolutionExplorer();

                    Handled = true;
                }
                else if (CmdName == "Microsoft.Provisioning.Sdk.Addin.Connect.SumbitMpfRequest")
                {
                    // Only XML parse errors are caught inside this handler. Any other exception
                    // from the submission leaves Exec.
                    SubmitRequestFromCurrentCodeWindow();

                    Handled = true;
                }
            }
        }

        /// <summary>
        /// Adds the two code window commands, each in its own try block so that a failure adding
        /// the first still lets the second be added. Both are created invisible, so QueryStatus
        /// alone decides when they appear.
        /// </summary>
        private void AddCodeWindowContextCommands(Commands2 commands, object[] contextGUIDS)
        {
            // add the register namespaec command
            try
            {
                // The command name given here becomes
                // "Microsoft.Provisioning.Sdk.Addin.Connect.RegisterMpfNamespace", the full name
                // that QueryStatus and Exec compare against.
                Command regCommand = commands.AddNamedCommand2(
                    addInInstance,
                    "RegisterMpfNamespace",
                    "Register MPF Namespace",
                     "Registers a namespace with the MPF engine",
                    false,
                    3,
                    ref contextGUIDS,
                    (int)vsCommandStatus.vsCommandStatusInvisible,
                    (int)vsCommandStyle.vsCommandStylePictAndText,
                    vsCommandControlType.vsCommandControlTypeButton);

                // The command bar is looked up by its name, "Code Window". Position 1 places the
                // control at the top of that context menu.
                _CommandBars cmdBars = (_CommandBars)applicationObject.CommandBars;
                CommandBar menuBarCommandBar = (CommandBar)cmdBars["Code Window"];
                regCommand.AddControl(menuBarCommandBar, 1);
            }
            catch (System.ArgumentException)
            {
                // If we are here, then the exception is probably because a command with that name
                // already exists.
            }

            // add the submit mpf request command
            try
            {
                // The name "SumbitMpfRequest" must match, character for character, the strings
                // tested in QueryStatus and Exec, or the command is never enabled or run.
                Command regCommand = commands.AddNamedCommand2(
                    addInInstance,
                    "SumbitMpfRequest",
                    "Submit MPF Request",
                     "Submits a request to the provisioning engine",
                    false,
                    4,
                    ref contextGUIDS,
                    (int)vsCommandStatus.vsCommandStatusInvisible,
                    (int)vsCommandStyle.vsCommandStylePictAndText,
                    vsCommandControlType.vsCommandControlTypeButton);

                // Added at position 1 after the register command, so this control ends up above it
                // in the context menu.
                _CommandBars cmdBars = (_CommandBars)applicationObject.CommandBars;
                CommandBar menuBarCommandBar = (CommandBar)cmdBars["Code Window"];
                regCommand.AddControl(menuBarCommandBar, 1);
            }
            catch (System.ArgumentException)
            {
                // If we are here, then the exception is probably because a command with that name
                // already exists.
            }
        }

        /// <summary>
        /// Registers the Tools menu command that reopens all tool windows and returns the context
        /// array for the caller to pass on.
        /// </summary>
        private object[] CreateToolsMenuCommands(object[] contextGUIDS, Commands2 commands)
        {
            // add the show all tool windows command to the tools menu
            try
            {
                // The initial status is Supported plus Enabled. These are separate bit flags, so
                // the sum equals their bitwise OR.
                Command toolsCommand = commands.AddNamedCommand2(
                    addInInstance,
                    "MpfDevelopmentTools",
                    SdkConstants.ConnectToolMenuCommandText,
                    SdkConstants.ConnectToolMenuToolTip,
                    false,
                    1,
                    ref contextGUIDS,
                    (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                    (int)vsCommandStyle.vsCommandStylePictAndText,
                    vsCommandControlType.vsCommandControlTypeButton);

                _CommandBars cmdBars = (_CommandBars)applicationObject.CommandBars;
                // The control is placed first in the command bar named "Tools".
                CommandBar toolsCommandBar = (CommandBar)cmdBars["Tools"];
                toolsCommand.AddControl(toolsCommandBar, 1);
            }
            catch (System.ArgumentException)
            {
                // If we are here, then the exception is probably because a command with that name
                // already exists.
            }

            // Returned so that OnConnection can pass the same array to the next registration
            // helper.
            return contextGUIDS;
        }

        /// <summary>
        /// Registers a second command with the same caption as the code window's register command
        /// but a different name. This lets QueryStatus apply its Solution Explorer selection rules
        /// to it.
        /// </summary>
        private object[] AddSolutionExplorerContextCommands(object[] contextGUIDS, Commands2 commands)
        {
            // add the register namespace command to the solution explorer item context menu
            try
            {
                Command regCommand = commands.AddNamedCommand2(
                    addInInstance,
                    "SolnRegisterMpfNamespace",
                    "Register MPF Namespace",
                     "Registers a namespace with the MPF engine",
                    false,
                    3,
                    ref contextGUIDS,
                    (int)vsCommandStatus.vsCommandStatusInvisible,
                    (int)vsCommandStyle.vsCommandStylePictAndText,
                    vsCommandControlType.vsCommandControlTypeButton);

                _CommandBars cmdBars = (_CommandBars)applicationObject.CommandBars;
                // The "Item" command bar holds the context menu for project items in Solution
                // Explorer, as the comment above notes.
                CommandBar itemCommandBar = (CommandBar)cmdBars["Item"];
                regCommand.AddControl(itemCommandBar, 1);
            }
            catch (System.ArgumentException)
            {
                // If we are here, then the exception is probably because a command with that name
                // already exists.
            }

            return contextGUIDS;
        }

        /// <summary>
        /// Creates the tool window by class name from this assembly's file. CreateToolWindow2
        /// returns the hosted control instance through objTemp, and that instance is then cast,
        /// given the DTE and wired to handlers here.
        /// </summary>
        private void CreateFindProcedureUsageToolWindow(object application, Windows2 windows2, Assembly asm)
        {
            // create the Procedure Usage Tool Window
            object objTemp = null;
            findProcedureUsageWindow = windows2.CreateToolWindow2(this.addInInstance,
                asm.Location,
                "Microsoft.Provisioning.Sdk.Addin.FindProcedureUsage",
                SdkConstants.ConnectFindProcedureUsageTitle,
                SdkConstants.GuidFindProcedureUsage,
                ref objTemp);

            // The cast throws if the class name above does not create a FindProcedureUsage
            // instance.
            findProcedureUsage = (FindProcedureUsage)objTemp;
            findProcedureUsage.ApplicationObject = (EnvDTE.DTE)application;

            // A double-click here is routed to the namespace explorer through
            // FindProcedureUsage_ProcedureDoubleClicked. The two request events below share their
            // handlers with the other browsers.
            findProcedureUsage.ProcedureDoubleClicked += new EventHandler<ProcedureTreeNodeEventArgs>(FindProcedureUsage_ProcedureDoubleClicked);
            findProcedureUsage.MpsRequestSubmitted += new EventHandler<RequestSubmissionEventArgs>(MpsRequestSubmitted);
            findProcedureUsage.MpsResponseRecieved += new EventHandler<RequestSubmissionEventArgs>(MpsResponseRecieved);

            // GetHbitmap creates a new GDI bitmap handle from the resource image, which is passed
            // to the window as its tab icon.
            findProcedureUsageWindow.SetTabPicture(Resources.Procedure.GetHbitmap());

            findProcedureUsageWindow.Visible = true;
        }

        /// <summary>
        /// The content browser gets no DTE and raises no events handled here. It is only fed
        /// content by ProcedureBrowser_ProcedureSelected.
        /// </summary>
        private void CreateContentBrowserToolWindow(Windows2 windows2, Assembly asm)
        {
            object objTemp=null;
            contentWindow = windows2.CreateToolWindow2(this.addInInstance,
                asm.Location,
                "Microsoft.Provisioning.Sdk.Addin.ContentBrowser",
                SdkConstants.ConnectContentBrowserTitle,
                SdkConstants.GuidContent,
                ref objTemp);

            // Kept so that the procedure selection handler can clear and set its content.
            contentBrowser = (ContentBrowser)objTemp;

            contentWindow.Visible = true;
        }

        /// <summary>
        /// Creates the procedure browser, whose selection drives the content browser and the find
        /// usage window, and whose double-click selects the procedure in the namespace explorer.
        /// </summary>
        private void CreateProcedureBrowserToolWindow(object application, Windows2 windows2, Assembly asm)
        {
            // create the Procedure Browser
            object objTemp = null;
            procedureWindow = windows2.CreateToolWindow2(this.addInInstance,
                asm.Location,
                "Microsoft.Provisioning.Sdk.Addin.ProcedureBrowser",
                SdkConstants.ConnectProcedureBrowserTitle,
                SdkConstants.GuidProcedure,
                ref objTemp);

            procedureBrowser = (ProcedureBrowser)objTemp;
            // The DTE is assigned before the events are wired, so it is in place before any
            // handler can run.
            procedureBrowser.ApplicationObject = (EnvDTE.DTE)application;

            procedureBrowser.ProcedureSelected += new EventHandler<ProcedureBrowserEventArgs>(ProcedureBrowser_ProcedureSelected);
            procedureBrowser.ProcedureDoubleClicked += new EventHandler<ProcedureTreeNodeEventArgs>(ProcedureBrowser_ProcedureDoubleClicked);
            procedureBrowser.MpsRequestSubmitted += new EventHandler<RequestSubmissionEventArgs>(MpsRequestSubmitted);
            procedureBrowser.MpsResponseRecieved += new EventHandler<RequestSubmissionEventArgs>(MpsResponseRecieved);

            procedureWindow.SetTabPicture(Resources.Namespaces.GetHbitmap());

            procedureWindow.Visible = true;
        }

        /// <summary>
        /// Creates the namespace explorer, the starting point of the selection chain:
        /// NamespaceSelected fills the procedure browser and the find usage window.
        /// </summary>
        private void CreateNamespaceExplorerToolWindow(object application, Windows2 windows2, Assembly asm)
        {
            // create the Namespace Explorer
            object objTemp = null;
            namespaceWindow = windows2.CreateToolWindow2(this.addInInstance,
                asm.Location,
                "Microsoft.Provisioning.Sdk.Addin.NamespaceExplorer",
                SdkConstants.ConnectNamespaceBrowserTitle,
                SdkConstants.GuidNamespace,
                ref objTemp);

            namespaceExplorer = (NamespaceExplorer)objTemp;
            namespaceExplorer.ApplicationObject = (EnvDTE.DTE)application;
            // The control receives its own hosting window, which is set before the sites are
            // loaded.
            namespaceExplorer.ParentToolWindow = (EnvDTE80.Window2)namespaceWindow;
            // Sites are loaded and the tree is refreshed before the events below are subscribed.
            // Any NamespaceSelected raised during this initial load is therefore not handled by
            // this class.
            namespaceExplorer.LoadProvisioningSites();
            namespaceExplorer.RefreshTree();

            namespaceExplorer.NamespaceSelected += new EventHandler<NamespaceBrowserEventArgs>(NamespaceExplorer_NamespaceSelected);
            namespaceExplorer.MpsRequestSubmitted += new EventHandler<RequestSubmissionEventArgs>(MpsRequestSubmitted);
            namespaceExplorer.MpsResponseRecieved += new EventHandler<RequestSubmissionEventArgs>(MpsResponseRecieved);

            // The namespace root image is used as the tab icon. The procedure browser above uses
            // the Namespaces image and the find usage window uses the Procedure image.
            namespaceWindow.SetTabPicture(Resources.NSRoot.GetHbitmap());

            namespaceWindow.Visible = true;
        }

        /// <summary>
        /// Returns true only when all four tool window fields are non-null and visible. A single
        /// hidden or missing window makes the result false.
        /// </summary>
        private bool AllWindowsAreOpen()
        {
            bool bAllAreOpen = true;
            // check to make sure all tool windows are open
            if (!WindowIsNotNullAndVisible(namespaceWindow))
                bAllAreOpen = false;
            if (!WindowIsNotNullAndVisible(procedureWindow))
                bAllAreOpen = false;
            if (!WindowIsNotNullAndVisible(findProcedureUsageWindow))
                bAllAreOpen = false;
            if (!WindowIsNotNullAndVisible(contentWindow))
                bAllAreOpen = false;


            return bAllAreOpen;
        }

        /// <summary>
        /// The null check comes first so that Visible is never read on a window that was not
        /// created.
        /// </summary>
        private bool WindowIsNotNullAndVisible(Window window)
        {
            return (window != null && window.Visible);
        }

        /// <summary>
        /// Shows and activates each existing window in turn: content, find usage, procedure, then
        /// namespace. Because the namespace explorer is activated last, it ends up with focus.
        /// </summary>
        private void OpenAllToolWindows()
        {
            // show the content window
            if (contentWindow != null)
            {
                contentWindow.Visible = true;
                contentWindow.Activate();
            }
            // show the find procedure usage window
            if (findProcedureUsageWindow != null)
            {
                findProcedureUsageWindow.Visible = true;
                findProcedureUsageWindow.Activate();
            }

            if (procedureWindow != null)
            {
                // show the Procedure window
                procedureWindow.Visible = true;
                procedureWindow.Activate();

            }

            if (namespaceWindow != null)
            {
                // show the Namespace Explorer window
                namespaceWindow.Visible = true;
                namespaceWindow.Activate();
            }
        }

        /// <summary>
        /// Closes each created window without prompting to save. The fields keep their references
        /// after closing.
        /// </summary>
        private void CloseAllToolWindows()
        {
            if (namespaceWindow != null)
                namespaceWindow.Close(vsSaveChanges.vsSaveChangesNo);

            if (procedureWindow != null)
                procedureWindow.Close(vsSaveChanges.vsSaveChangesNo);

            if (findProcedureUsageWindow != null)
                findProcedureUsageWindow.Close(vsSaveChanges.vsSaveChangesNo);

            if (contentWindow != null)
                contentWindow.Close(vsSaveChanges.vsSaveChangesNo);
        }

        /// <summary>
        /// Fetches the Output window each time, but looks for or adds the "MPF Output" pane only
        /// while outputWindowPane is still null.
        /// </summary>
        private void CreateCustomOutputWindowPane()
        {
            outputWindow = (OutputWindow)applicationObject.Windows.Item(
                    EnvDTE.Constants.vsWindowKindOutput).Object;
            if (outputWindowPane == null)
            {
                bool hasMyOutputWinPane = false;
                // The whole pane collection is scanned without stopping at a match. If several
                // panes are named "MPF Output", ignoring case, the last one found is kept.
                foreach (OutputWindowPane owp in outputWindow.OutputWindowPanes)
                {
                    if (owp.Name.Equals("MPF Output", StringComparison.InvariantCultureIgnoreCase))
                    {
                        hasMyOutputWinPane = true;
                        outputWindowPane = owp;
                    }
                }

                // A new pane is added only when none matches, so reloading the add-in reuses a
                // pane left over from an earlier session.
                if (!hasMyOutputWinPane)
                    outputWindowPane = outputWindow.OutputWindowPanes.Add("MPF Output");
            }
        }

        /// <summary>
        /// Reads the active document's full text, registers a namespace from it, reports the
        /// outcome to the output pane, and then refreshes the namespace tree.
        /// </summary>
        private void RegisterNamespaceFromCurrentCodeWindow()
        {

            TextSelection objSel = (TextSelection)applicationObject.ActiveDocument.Selection;
            // The caret position is saved so that it can be restored after SelectAll replaces the
            // selection.
            int currentColumn = objSel.CurrentColumn;
            int currentLine = objSel.CurrentLine;

            objSel.SelectAll();

            string documentXml = objSel.Text;
            // Passing false to MoveTo collapses the selection back to a caret at the saved line
            // and column, so the user's view is left as it was apart from any previous selection.
            objSel.MoveTo(currentLine, currentColumn, false);

            try
            {
                outputWindowPane.Activate();

                outputWindowPane.OutputString("\r\n");
                outputWindowPane.OutputString(Resources.ConnectRegisteringNamespace);

                // A false result is reported to the pane as a failure, while an exception goes to
                // the message box below using the invalid XML message with the exception text.
                if (Utilities.RegisterNamespaceFromString(documentXml))
                {
                    outputWindowPane.OutputString(Resources.ConnectSuccessfullyRegisteredNamespace);
                }
                else
                {
                    outputWindowPane.OutputString(Resources.ConnectNamespaceRegistrationFailed);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    String.Format(CultureInfo.InvariantCulture, Resources.ConnectDocumentIsNotValidXml, ex.Message),
                    Resources.SdkAlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // refresh the tree
            try
            {
                // The refresh runs whether registration succeeded or failed. Its exceptions are
                // swallowed, so a failed refresh never hides the message already shown.
                if (namespaceExplorer != null)
                    namespaceExplorer.RefreshTree();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same registration flow as the code window version, but the text comes from the item
        /// selected in Solution Explorer, which is opened in code view if needed.
        /// </summary>
        private void RegisterNamespaceFromSolutionExplorer()
        {
            UIHierarchy h = applicationObject.ToolWindows.SolutionExplorer;
            // Uses the first selected item, the same one QueryStatus checked when it enabled this
            // command.
            UIHierarchyItem item = (UIHierarchyItem)(((Array)h.SelectedItems).GetValue(0));

            ProjectItem projectItem = (ProjectItem)item.Object;

            Document activeDocument = null;

            // Both branches open the item in code view and take its document, so the item is read
            // in code view whether or not it was already open.
            if (!(projectItem.get_IsOpen(Constants.vsViewKindCode)))
            {
                Window win = projectItem.Open(Constants.vsViewKindCode);
                activeDocument = win.Document;
            }
            else
            {
                Window win = projectItem.Open(Constants.vsViewKindCode);
                activeDocument = win.Document;
            }

            // Reads the full document text while preserving the caret, as in
            // RegisterNamespaceFromCurrentCodeWindow.
            TextSelection objSel = (TextSelection)activeDocument.Selection;
            int currentColumn = objSel.CurrentColumn;
            int currentLine = objSel.CurrentLine;

            objSel.SelectAll();

            string documentXml = objSel.Text;
            objSel.MoveTo(currentLine, currentColumn, false);

            try
            {
                outputWindowPane.Activate();

                outputWindowPane.OutputString("\r\n");
                outputWindowPane.OutputString(Resources.ConnectRegisteringNamespace);

                // The outcome is reported in the same way as the code window path: a boolean
                // result goes to the output pane and an exception goes to a message box.
                if (Utilities.RegisterNamespaceFromString(documentXml))
                {
                    outputWindowPane.OutputString(Resources.ConnectSuccessfullyRegisteredNamespace);
                }
                else
                {
                    outputWindowPane.OutputString(Resources.ConnectNamespaceRegistrationFailed);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    String.Format(CultureInfo.InvariantCulture, Resources.ConnectDocumentIsNotValidXml, ex.Message),
                    Resources.SdkAlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // refresh the tree
            try
            {
                if (namespaceExplorer != null)
                    namespaceExplorer.RefreshTree();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parses the active document as XML, submits it, and writes the pretty-printed response to
        /// the output pane.
        /// </summary>
        private void SubmitRequestFromCurrentCodeWindow()
        {
            TextSelection objSel = (TextSelection)applicationObject.ActiveDocument.Selection;
            int currentColumn = objSel.CurrentColumn;
            int currentLine = objSel.CurrentLine;

            objSel.SelectAll();

            string documentXml = objSel.Text;
            objSel.MoveTo(currentLine, currentColumn, false);

            XmlDocument doc = new XmlDocument();
            // With a null resolver, LoadXml does not fetch external DTDs or entities named in the
            // document.
            doc.XmlResolver = null;
            try
            {
                // A malformed document throws XmlException here, before MpfRequest is created, and
                // is reported by the catch below.
                doc.LoadXml(documentXml);
                MpfRequest req = new MpfRequest();

                XmlDocument response = req.SubmitRequest(doc, true);

                // The output window is made visible because the response is written there. This
                // happens only after SubmitRequest has returned.
                outputWindowPane.Activate();
                applicationObject.Windows.Item(Constants.vsWindowKindOutput).Visible = true;

                outputWindowPane.OutputString("\r\n");
                // The "submitting" and "finished" messages are both written after the response
                // arrives, followed by the formatted response.
                outputWindowPane.OutputString(Resources.ConnectSubmittingRequest + "\r\n");
                outputWindowPane.OutputString(Resources.ConnectFinishedSubmittingRequest + "\r\n");
                outputWindowPane.OutputString(Utilities.PrettyPrint(response.OuterXml) + "\r\n");
            }
            catch (XmlException ex)
            {
                MessageBox.Show(
                    String.Format(CultureInfo.InvariantCulture, Resources.ConnectDocumentIsNotValidXml, ex.Message),
                    Resources.SdkAlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles responses raised by the namespace explorer, procedure browser and find usage
        /// window. It prints the event's RequestDocument to the output pane, and any exception is
        /// swallowed so that it never reaches the raising control.
        /// </summary>
        private void MpsResponseRecieved(object sender, RequestSubmissionEventArgs e)
        {
            // send message to output window
            try
            {
                outputWindowPane.Activate();
                applicationObject.Windows.Item(Constants.vsWindowKindOutput).Visible = true;

                outputWindowPane.OutputString("\r\n");
                outputWindowPane.OutputString(Resources.ConnectResponseRecieved + "\r\n");
                outputWindowPane.OutputString(Utilities.PrettyPrint(e.RequestDocument.OuterXml) + "\r\n");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles request submissions from the same three tool windows and echoes the request
        /// document to the output pane. Any exception is swallowed.
        /// </summary>
        private void MpsRequestSubmitted(object sender, RequestSubmissionEventArgs e)
        {
            // send message to output window
            try
            {
                outputWindowPane.Activate();
                applicationObject.Windows.Item(Constants.vsWindowKindOutput).Visible = true;

                outputWindowPane.OutputString("\r\n");
                outputWindowPane.OutputString(Resources.ConnectSubmittingRequest + "\r\n");
                outputWindowPane.OutputString(Utilities.PrettyPrint(e.RequestDocument.OuterXml) + "\r\n");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles a selection in the namespace explorer. It refreshes the procedure browser,
        /// updates the find usage names and sets the Properties window selection.
        /// </summary>
        private void NamespaceExplorer_NamespaceSelected(object sender, NamespaceBrowserEventArgs e)
        {

            if (procedureWindow != null && procedureBrowser != null)
            {
                // The procedure tree is cleared on every selection. For example, selecting a
                // namespace node with no procedure leaves the procedure browser empty.
                procedureBrowser.ClearTree();
                if (e.MpfProcedure != null)
                {
                    procedureBrowser.LoadTree(e.MpfProcedure);
                }
            }

            if (findProcedureUsageWindow != null && findProcedureUsage != null && e.MpfProcedure != null)
            {
                // The find usage names are updated only when a procedure was selected. Selecting a
                // namespace leaves the previous names in place.
                findProcedureUsage.NamespaceName = e.MpfProcedure.NamespaceName;
                findProcedureUsage.ProcedureName = e.MpfProcedure.ProcedureName;
            }

            // A namespace takes priority over a procedure for the Properties window. When neither
            // is set, an empty array clears the selection.
            if (e.MpfNamespace != null)
            {
                object[] contextObjects = new object[] { e.MpfNamespace };
                namespaceWindow.SetSelectionContainer(ref contextObjects);
            }
            else if (e.MpfProcedure != null)
            {
                object[] contextObjects = new object[] { e.MpfProcedure };
                namespaceWindow.SetSelectionContainer(ref contextObjects);
            }
            else
            {
                object[] contextObjects = new object[] { };
                namespaceWindow.SetSelectionContainer(ref contextObjects);
            }
        }

        /// <summary>
        /// Handles a selection in the procedure browser. It updates the content browser and the
        /// find usage names, then sets the Properties window selection from the selected procedure.
        /// </summary>
        private void ProcedureBrowser_ProcedureSelected(object sender, ProcedureBrowserEventArgs e)
        {
            if (contentWindow != null && contentBrowser != null)
            {
                contentBrowser.ClearContent();

                // Content is cleared first and set only when it is non-empty, so an empty or null
                // string leaves the content browser blank.
                if (e.ProcedureContent != null && e.ProcedureContent.Length > 0)
                {
                    contentBrowser.ProcedureContent = e.ProcedureContent;
                }
            }

            if (findProcedureUsageWindow != null && findProcedureUsage != null)
            {
                // Null names become empty strings, so the find usage window is never given null
                // names.
                findProcedureUsage.NamespaceName = e.NamespaceName != null ? e.NamespaceName : String.Empty;
                findProcedureUsage.ProcedureName = e.ProcedureName != null ? e.ProcedureName : String.Empty;
            }

            // A procedure is shown in the Properties window. When there is none, the empty array
            // clears the selection.
            if (e.Procedure != null)
            {
                object[] contextObjects = new object[] { e.Procedure };
                procedureWindow.SetSelectionContainer(ref contextObjects);
            }
            else if (e.Procedure == null)
            {
                object[] contextObjects = new object[] { };
                procedureWindow.SetSelectionContainer(ref contextObjects);
            }
        }

        /// <summary>
        /// A double-click in the procedure browser selects the same procedure in the namespace
        /// explorer, if that explorer exists.
        /// </summary>
        private void ProcedureBrowser_ProcedureDoubleClicked(object sender, ProcedureTreeNodeEventArgs e)
        {
            if (namespaceExplorer != null)
            {
                namespaceExplorer.SelectProcedureByName(e.Procedure);
            }
        }

        /// <summary>
        /// A double-click in the find usage window also routes back to the namespace explorer, so
        /// both windows move the selection in the same way.
        /// </summary>
        private void FindProcedureUsage_ProcedureDoubleClicked(object sender, ProcedureTreeNodeEventArgs e)
        {
            if (namespaceExplorer != null)
            {
                namespaceExplorer.SelectProcedureByName(e.Procedure);
            }
        }

        /// <summary>
        /// The tool windows and their hosted controls are assigned only in startup mode. They stay
        /// null after UI setup alone, which is why the handlers check them before use.
        /// </summary>
        Window namespaceWindow;
        Window procedureWindow;
        Window contentWindow;
        Window findProcedureUsageWindow;
        NamespaceExplorer namespaceExplorer;
        ProcedureBrowser procedureBrowser;
        ContentBrowser contentBrowser;
        FindProcedureUsage findProcedureUsage;
        /// <summary>
        /// Set by CreateCustomOutputWindowPane. outputWindowPane must be non-null before any
        /// handler that writes output runs.
        /// </summary>
        OutputWindow outputWindow;
        OutputWindowPane outputWindowPane;

    }

    /// <summary>
    /// Answers every ICustomTypeDescriptor query through the TypeDescriptor overloads that take a
    /// Type. This means subclasses expose their declared attributes, properties and events, and
    /// only the component name is supplied per instance. Using GetType() rather than passing this
    /// avoids TypeDescriptor calling back into these same members.
    /// </summary>
    public abstract class CustomTypeDescriptor : ICustomTypeDescriptor
    {
        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            // Calls GetType(), so the attributes are those of the runtime subclass, not of this
            // abstract base.
            return TypeDescriptor.GetAttributes(GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return ComponentName;
        }

        /// <summary>
        /// The only member a subclass must supply. It is returned as-is by GetComponentName.
        /// </summary>
        protected abstract string ComponentName
        {
            get;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(GetType());
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(GetType(), editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(GetType(), attributes);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(GetType());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(GetType(), attributes);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return TypeDescriptor.GetProperties(GetType());
        }

        /// <summary>
        /// Returns this instance as the owner, so the type-level property descriptors are read and
        /// written against this object.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }

}
