/*
 * Hosts the right-click menu for procedure nodes in an add-in tool window and carries out each
 * menu action through ApplicationObject. The handlers act on RightClickedNode, which only this
 * class or a subclass can set. SetContextMenuAvailability enables or disables the items for the
 * procedure about to be shown. The chosen Click handler then reads the node's MpfProcedure, acts
 * on it and clears the node. The actions are: insert an execute call into the active XML document,
 * open a form that runs the procedure, add a sample request file to the startup project, copy the
 * invoke XML, or remove the procedure. Request and response events raised by the execute form are
 * passed on through this control's own events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Xml.XPath;
using System.Xml.Schema;
using EnvDTE;
using EnvDTE80;


namespace Microsoft.Provisioning.Sdk.Addin
{
    public class MpfToolWindowControl : UserControl
    {


        #region Events

        /// <summary>
        /// Backing delegates for the two events below; the explicit add and remove accessors
        /// combine handlers into these fields, and the On methods invoke them.
        /// </summary>
        private EventHandler<RequestSubmissionEventArgs> MpsRequestSubmittedEvent;
        private EventHandler<RequestSubmissionEventArgs> MpsResponseRecievedEvent;

        [Description("Occurs when a request is submitted to the provisioning engine ")]
        internal event EventHandler<RequestSubmissionEventArgs> MpsRequestSubmitted
        {
            add { MpsRequestSubmittedEvent += value; }
            remove { MpsRequestSubmittedEvent -= value; }
        }

        [Description("Occurs when a response is returned from the provisioning engine ")]
        internal event EventHandler<RequestSubmissionEventArgs> MpsResponseRecieved
        {
            add { MpsResponseRecievedEvent += value; }
            remove { MpsResponseRecievedEvent -= value; }
        }

        /// <summary>
        /// Raises the MPSRequestSubmitted event
        /// </summary>
        /// <param name="sender">Usually the control that raised the event</param>
        /// <param name="e">Event Arguments</param>
        internal void OnMpsRequestSubmitted(object sender, RequestSubmissionEventArgs e)
        {
            // Null means no handler is attached, and invoking a null delegate would throw
            // NullReferenceException.
            if (MpsRequestSubmittedEvent != null)
            {
                MpsRequestSubmittedEvent(sender, e);
            }
        }

        /// <summary>
        /// Raises the MPSResponseRecieved event
        /// </summary>
        /// <param name="sender">Usually the control that raised the event</param>
        /// <param name="e">Event Arguments</param>
        internal void OnMpsResponseRecieved(object sender, RequestSubmissionEventArgs e)
        {
            if (MpsResponseRecievedEvent != null)
            {
                MpsResponseRecievedEvent(sender, e);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Tool window that hosts this control, exposed through ParentToolWindow.
        /// </summary>
        private Window2 parentToolWindow;
        private TreeNode originallySelectedNode;
        /// <summary>
        /// Tree node whose Tag the menu handlers read as an MpfProcedure; the handlers set it back
        /// to null after use, so a later click acts on no procedure until a new node is assigned.
        /// </summary>
        private TreeNode rightClickedNode;
        /// <summary>
        /// Automation root used to reach the active document and the open solution; the handlers
        /// dereference it without a null check, so it must be set before any menu item is clicked.
        /// </summary>
        private DTE applicationObject;

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the ToolWindowControl control
        /// </summary>
        public MpfToolWindowControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Public setter but protected getter: outside code assigns the environment, and only this
        /// class and its subclasses read it.
        /// </summary>
        public DTE ApplicationObject
        {
            protected get { return applicationObject; }
            set { applicationObject = value; }
        }

        public Window2 ParentToolWindow
        {
            get { return parentToolWindow; }
            set { parentToolWindow = value; }
        }

        protected TreeNode OriginallySelectedNode
        {
            get { return originallySelectedNode; }
            set { originallySelectedNode = value; }
        }

        protected TreeNode RightClickedNode
        {
            get { return rightClickedNode; }
            set { rightClickedNode = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no document is active, and in that case RightClickedNode is left set.
        /// </summary>
        protected virtual void ProcedureInsertCallMenuItemClick(object sender, EventArgs e)
        {
            if (ApplicationObject.ActiveDocument != null)
            {
                string invokeXml =
                    "<execute namespace=\"{0}\" procedure=\"{1}\">" +
                    "<before source=\"data\" destination=\"executeData\" mode=\"merge\" />" +
                    "<after source=\"executeData\" destination=\"data\" mode=\"insert\" />" +
                    "</execute>";
                string namespaceName = string.Empty;
                string procedureName = string.Empty;

                // When there is no node or its Tag is not an MpfProcedure, both names stay empty
                // and the element is still inserted, with empty attributes.
                if (rightClickedNode != null)
                    if (rightClickedNode.Tag != null)
                        if (rightClickedNode.Tag is MpfProcedure)
                        {
                            namespaceName = ((MpfProcedure)rightClickedNode.Tag).NamespaceName;

                            if (rightClickedNode.Tag != null)
                                if (rightClickedNode.Tag is MpfProcedure)
                                    procedureName = ((MpfProcedure)rightClickedNode.Tag).ProcedureName;
                        }
                rightClickedNode = null;


                // Example: namespace ns and procedure Proc give <execute namespace="ns"
                // procedure="Proc"> followed by the before and after children.
                invokeXml = String.Format(CultureInfo.InvariantCulture, invokeXml, new object[] { namespaceName, procedureName });


                // The cast assumes the active document's Selection is a TextSelection;
                // SetContextMenuAvailability enables this item only when the document name
                // contains .xml.
                TextSelection selection = (TextSelection)ApplicationObject.ActiveDocument.Selection;

                // An empty selection is just a caret, so the text goes after it; when text is
                // selected, the inserted text is left selected.
                int insertFlags = (selection.IsEmpty) ? Convert.ToInt32(vsInsertFlags.vsInsertFlagsInsertAtEnd, CultureInfo.InvariantCulture)
                    : Convert.ToInt32(vsInsertFlags.vsInsertFlagsContainNewText, CultureInfo.InvariantCulture);

                selection.Insert(Utilities.PrettyPrint(invokeXml), insertFlags );

            }
        }

        /// <summary>
        /// Builds a compiled schema from the procedure's input XSD and opens ExecuteProcedureForm
        /// modally to run the procedure.
        /// </summary>
        protected virtual void ProcedureExecuteMenuItemClick(object sender, EventArgs e)
        {
            if (rightClickedNode != null)
                if (rightClickedNode.Tag != null)
                    if (rightClickedNode.Tag is MpfProcedure)
                    {
                        MpfProcedure mpfProcedure = (MpfProcedure)rightClickedNode.Tag;

                        StringReader inputStringReader = new StringReader(mpfProcedure.InputSchema);
                        // XmlSchema.Read with no validation handler throws on malformed XSD, and
                        // Compile throws on schema errors, so a bad InputSchema surfaces here as
                        // an exception.
                        XmlSchema schema = XmlSchema.Read(inputStringReader, null);

                        XmlSchemaSet schemaSet = new XmlSchemaSet();
                        schemaSet.Add(schema);
                        schemaSet.Compile();

                       
                        ExecuteProcedureForm form = new ExecuteProcedureForm();
                        form.Schema = schema;
                        form.NamespaceName = mpfProcedure.NamespaceName;
                        form.ProcedureName = mpfProcedure.ProcedureName;
                        // FormIsValid decides whether the dialog is shown at all; the form is
                        // disposed whether or not it was shown.
                        if (form.FormIsValid)
                        {
                            // Handlers are attached before ShowDialog so that events raised while
                            // the modal dialog runs reach this control's subscribers.
                            form.MpsRequestSubmitted += new EventHandler<RequestSubmissionEventArgs>(ExecuteFormMpsRequestSubmitted);
                            form.MpsResponseRecieved += new EventHandler<RequestSubmissionEventArgs>(ExecuteFormMpsResponseRecieved);
                            form.ShowDialog();
                        }
                        form.Dispose();
                    }
            rightClickedNode = null;
        }

        /// <summary>
        /// Generates a sample request for the right-clicked procedure and writes it into a new XML
        /// file in the startup project.
        /// </summary>
        protected virtual void ProcedureCreateSampleMenuItemClick(object sender, EventArgs e)
        {
            string sampleRequest = string.Empty;
            if (rightClickedNode != null)
                if (rightClickedNode.Tag != null)
                    if (rightClickedNode.Tag is MpfProcedure)
                    {
                        MpfProcedure mpfProcedure = (MpfProcedure)rightClickedNode.Tag;
                        // With an input schema the sample is built from it; otherwise only the
                        // namespace and procedure names are used. Without a procedure node,
                        // sampleRequest stays empty, yet the file below is still created.
                        if (mpfProcedure.HasInputSchema)
                            sampleRequest = Utilities.GenerateSampleRequest(mpfProcedure.NamespaceName, mpfProcedure.ProcedureName, mpfProcedure.InputSchema);
                        else
                            sampleRequest = Utilities.GenerateSampleRequest(mpfProcedure.NamespaceName, mpfProcedure.ProcedureName);
                    }
            rightClickedNode = null;

            if (ApplicationObject.Solution != null && ApplicationObject.Solution.Projects.Count > 0)
            {
                //grab the startup projects
                SolutionBuild2 solutionObj = (SolutionBuild2)ApplicationObject.Solution.SolutionBuild;
                string startupProject = string.Empty;
                // Each pass overwrites the variable, so with several startup projects the last one
                // listed is used.
                foreach (string sp in (string[])solutionObj.StartupProjects)
                {
                    startupProject = sp;
                }

                Project proj = ApplicationObject.Solution.Item(startupProject);

                //get item template path
                Solution2 solution = (Solution2)ApplicationObject.Solution;
                string templatePath = solution.GetProjectItemTemplate("XMLFile.zip", "CSharp");

                //get file name
                string folderPath = System.IO.Path.GetDirectoryName(proj.FullName);
                // The file goes into the project file's folder, named by
                // Utilities.CreateUniqueSampleFileName for that folder.
                string filename = Utilities.CreateUniqueSampleFileName(folderPath);

                //assign to new item
                ProjectItem newItem = proj.ProjectItems.AddFromTemplate(templatePath, filename);
                // AddFromTemplate may return null even when it adds the item, so the item is
                // looked up again by file name.
                if (newItem == null)
                    newItem = proj.ProjectItems.Item(filename);

                if (newItem != null)
                    if (newItem.Document != null)
                    {
                        //inser the sample message
                        TextSelection selection = (TextSelection)newItem.Document.Selection;
                        // Moving to the end first places the sample after any template content;
                        // the second EndOfDocument leaves the caret after the inserted text.
                        selection.EndOfDocument(false);
                        int insertFlags = (selection.IsEmpty) ? Convert.ToInt32(vsInsertFlags.vsInsertFlagsInsertAtEnd, CultureInfo.InvariantCulture)
                            : Convert.ToInt32(vsInsertFlags.vsInsertFlagsContainNewText, CultureInfo.InvariantCulture);

                        selection.Insert(sampleRequest, insertFlags);
                        selection.EndOfDocument(false);

                    }
            }
        }

        /// <summary>
        /// Copies only when HasInvokeXml is true; otherwise the clipboard is left unchanged.
        /// </summary>
        protected virtual void ProcedureCopyToClipboardMenuItemClick(object sender, EventArgs e)
        {
            if (rightClickedNode != null)
                if (rightClickedNode.Tag != null)
                    if (rightClickedNode.Tag is MpfProcedure)
                    {
                        MpfProcedure mpfProcedure = (MpfProcedure)rightClickedNode.Tag;
                        if (mpfProcedure.HasInvokeXml)
                            Clipboard.SetText(mpfProcedure.InvokeXml);
                    }
            rightClickedNode = null;
        }

        protected virtual void ProcedureDeleteMenuItemClick(object sender, EventArgs e)
        {
            if (rightClickedNode != null)
                if (rightClickedNode.Tag != null)
                    if (rightClickedNode.Tag is MpfProcedure)
                    {
                        MpfProcedure mpfProcedure = (MpfProcedure)rightClickedNode.Tag;
                        // The prompt names the target as namespace::procedure, for example
                        // (ns::Proc); only a Yes answer continues.
                        if (MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Are you sure you want to delete this procedure? ({0}::{1})"
                            , new object[] { mpfProcedure.NamespaceName, mpfProcedure.ProcedureName }),
                            global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.SdkAlertTitle,
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question
                        ) == DialogResult.Yes)
                        {
                            // Removal is keyed by NamespaceId, not the namespace name shown in the
                            // prompt; a false result is reported in a second message box.
                            if (!Utilities.RemoveProcedure(applicationObject, mpfProcedure.NamespaceId, mpfProcedure.ProcedureName))
                                MessageBox.Show(
                                    global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.ToolWindowUnableToRemoveProcedure,
                                    global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.SdkAlertTitle,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand);
                        }
                    }
            rightClickedNode = null;
        }



        /// <summary>
        /// The form's sender is passed on unchanged, so subscribers see the form as sender, not
        /// this control.
        /// </summary>
        protected virtual void ExecuteFormMpsResponseRecieved(object sender, RequestSubmissionEventArgs e)
        {
            this.OnMpsResponseRecieved(sender, e);
        }

        protected virtual void ExecuteFormMpsRequestSubmitted(object sender, RequestSubmissionEventArgs e)
        {
            OnMpsRequestSubmitted(sender, e);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets Enabled and a tooltip for four of the five menu items according to the environment
        /// and the given procedure; the delete item is not touched.
        /// </summary>
        protected virtual void SetContextMenuAvailability(MpfProcedure mpfProcedure)
        {
            // A case-insensitive substring test on the document name: Data.XML matches after
            // lowering.
            if (ApplicationObject.ActiveDocument != null && ApplicationObject.ActiveDocument.Name.ToLower(CultureInfo.InvariantCulture).Contains(".xml"))
            {
                procedureInsertCallMenuItem.Enabled = true;
                procedureInsertCallMenuItem.ToolTipText = string.Empty;
            }
            else
            {
                procedureInsertCallMenuItem.Enabled = false;
                procedureInsertCallMenuItem.ToolTipText = "An Xml file must be active in the code window to use this feature.";
            }


            // Create Sample needs an open solution with projects and at least one startup project,
            // which is what ProcedureCreateSampleMenuItemClick reads.
            if ((ApplicationObject.Solution != null) && (ApplicationObject.Solution.Projects.Count > 0))
            {
                SolutionBuild2 solutionObj = (SolutionBuild2)ApplicationObject.Solution.SolutionBuild;
                if ((solutionObj.StartupProjects != null) && (((string[])solutionObj.StartupProjects).Length > 0))
                {
                    procedureCreateSampleMenuItem.Enabled = true;
                    procedureCreateSampleMenuItem.ToolTipText = string.Empty;
                }
                else
                {
                    procedureCreateSampleMenuItem.Enabled = false;
                    procedureCreateSampleMenuItem.ToolTipText = "A project must be open in order to use this feature";
                }
            }
            else
            {
                procedureCreateSampleMenuItem.Enabled = false;
                procedureCreateSampleMenuItem.ToolTipText = "A project must be open in order to use this feature";
            }

            if (mpfProcedure.HasInvokeXml)
            {
                procedureCopyToClipboardMenuItem.Enabled = true;
                procedureCopyToClipboardMenuItem.ToolTipText = string.Empty;
            }
            else
            {
                procedureCopyToClipboardMenuItem.Enabled = false;
                procedureCopyToClipboardMenuItem.ToolTipText = "No invokeXml is available for this procedure";
            }

            // Execute depends on HasInputSchema because the execute handler parses InputSchema as
            // an XSD.
            if (mpfProcedure.HasInputSchema)
            {
                procedureExecuteMenuItem.Enabled = true;
                procedureExecuteMenuItem.ToolTipText = string.Empty;
            }
            else
            {
                procedureExecuteMenuItem.Enabled = false;
                procedureExecuteMenuItem.ToolTipText = "No valid XSD-based schema is associated with this procedure";
            }
        }

        #endregion

        #region Windows Designer Generated Code

        /// <summary>
        /// Container that Dispose releases; the context menu is created inside it.
        /// </summary>
        private IContainer components = null;
        protected ContextMenuStrip procedureContextMenu;
        private ToolStripMenuItem procedureInsertCallMenuItem;
        private ToolStripMenuItem procedureExecuteMenuItem;
        private ToolStripMenuItem procedureCreateSampleMenuItem;
        private ToolStripMenuItem procedureCopyToClipboardMenuItem;
        private ToolStripMenuItem procedureDeleteMenuItem;
        private ToolStripSeparator toolStripSeparator1;

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            // The designer container is disposed only on explicit disposal, not when called from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the context menu in display order (insert call, execute, create sample,
        /// separator, copy, delete) and wires each item's Click handler, with layout suspended
        /// while the items are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.procedureContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.procedureInsertCallMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.procedureExecuteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.procedureCreateSampleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.procedureCopyToClipboardMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.procedureDeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.procedureContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // procedureContextMenu
            // 
            this.procedureContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.procedureInsertCallMenuItem,
            this.procedureExecuteMenuItem,
            this.procedureCreateSampleMenuItem,
            this.toolStripSeparator1,
            this.procedureCopyToClipboardMenuItem,
            this.procedureDeleteMenuItem});
            this.procedureContextMenu.Name = "procedureContextMenu";
            this.procedureContextMenu.Size = new System.Drawing.Size(209, 142);
            // 
            // procedureInsertCallMenuItem
            // 
            this.procedureInsertCallMenuItem.Name = "procedureInsertCallMenuItem";
            this.procedureInsertCallMenuItem.Size = new System.Drawing.Size(208, 22);
            this.procedureInsertCallMenuItem.Text = global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.MenuNameInsertCall;
            this.procedureInsertCallMenuItem.Click += new System.EventHandler(this.ProcedureInsertCallMenuItemClick);
            // 
            // procedureExecuteMenuItem
            // 
            this.procedureExecuteMenuItem.Name = "procedureExecuteMenuItem";
            this.procedureExecuteMenuItem.Size = new System.Drawing.Size(208, 22);
            this.procedureExecuteMenuItem.Text = global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.MenuNameExecute;
            this.procedureExecuteMenuItem.Click += new System.EventHandler(this.ProcedureExecuteMenuItemClick);
            // 
            // procedureCreateSampleMenuItem
            // 
            this.procedureCreateSampleMenuItem.Name = "procedureCreateSampleMenuItem";
            this.procedureCreateSampleMenuItem.Size = new System.Drawing.Size(208, 22);
            this.procedureCreateSampleMenuItem.Text = global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.MenuNameCreateSampleRequest;
            this.procedureCreateSampleMenuItem.Click += new System.EventHandler(this.ProcedureCreateSampleMenuItemClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(205, 6);
            // 
            // procedureCopyToClipboardMenuItem
            // 
            this.procedureCopyToClipboardMenuItem.Image = global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.Copy;
            this.procedureCopyToClipboardMenuItem.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.procedureCopyToClipboardMenuItem.Name = "procedureCopyToClipboardMenuItem";
            this.procedureCopyToClipboardMenuItem.Size = new System.Drawing.Size(208, 22);
            this.procedureCopyToClipboardMenuItem.Text = global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.MenuNameCopy;
            this.procedureCopyToClipboardMenuItem.Click += new System.EventHandler(this.ProcedureCopyToClipboardMenuItemClick);
            // 
            // procedureDeleteMenuItem
            // 
            this.procedureDeleteMenuItem.Image = global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.Delete;
            this.procedureDeleteMenuItem.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.procedureDeleteMenuItem.Name = "procedureDeleteMenuItem";
            this.procedureDeleteMenuItem.Size = new System.Drawing.Size(208, 22);
            this.procedureDeleteMenuItem.Text = global::Microsoft.Provisioning.Sdk.Addin.Properties.Resources.MenuNameDelete;
            this.procedureDeleteMenuItem.Click += new System.EventHandler(this.ProcedureDeleteMenuItemClick);
            // 
            // MPFToolWindowControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MpfToolWindowControl";
            this.procedureContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }



        #endregion

    }
}
