using System;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Schema;
using Microsoft.VisualStudio.CommandBars;
using System.Resources;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using Microsoft.Provisioning.Sdk.Addin.SchemaSample;

#pragma warning disable 1591
namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Basic tool window control class.
    /// </summary>
    public class ProcedureBrowser : MpfToolWindowControl
    {
        #region Field Definitions

        /// <summary>
        /// Kept so RefreshTree can rebuild the view from the last procedure passed to LoadTree.
        /// </summary>
        private MpfProcedure rootProcedure = null;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView procedureTree;
        private System.Windows.Forms.ImageList mpfImages;
        #endregion
        #region Custom Service Event Definitions

        /// <summary>
        /// Occurs when a node is selected in the procedure browser.
        /// </summary>
        [Description("Occurs when a node is selected in the procedure browser")]
        internal event EventHandler<ProcedureBrowserEventArgs> ProcedureSelected;

        /// <summary>
        /// Occurs when a procedure is double-clicked in the results list.
        /// </summary>
        [Description("Occurs when a procedure is double-clicked in the results list")]
        internal event EventHandler<ProcedureTreeNodeEventArgs> ProcedureDoubleClicked;

        #endregion
        #region Constructors

        #endregion

        #region Utility Methods
        /// <summary>
        /// Class Constructor.
        /// </summary>
        public ProcedureBrowser()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
        }
        /// <summary>
        /// Clears the current tree.
        /// </summary>
        internal void ClearTree()
        {
            // Only the displayed nodes are removed; rootProcedure is kept, so RefreshTree still
            // reloads the last procedure.
            procedureTree.Nodes.Clear();
        }

        /// <summary>
        /// Loads the supplied procedure into the tree.
        /// </summary>
        /// <param name="procedure">The procedure to load.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void LoadTree(MpfProcedure procedure)
        {
            rootProcedure = procedure;
            // The node key and text are both "Namespace::Procedure". Image index 3 is the
            // Procedure.bmp entry set up in InitializeComponent.
            TreeNode procedureNode = procedureTree.Nodes.Add(string.Format(CultureInfo.InvariantCulture, "{0}::{1}", procedure.NamespaceName, procedure.ProcedureName), string.Format(CultureInfo.InvariantCulture, "{0}::{1}", procedure.NamespaceName, procedure.ProcedureName), 3);
            procedureNode.ForeColor = System.Drawing.Color.Blue;
            procedureNode.Tag = procedure;

            if (procedure.HasInvokeXml == true)
            {
                procedureNode.Tag = procedure;
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps LoadXml from fetching any external resource the invokeXml
                // refers to.
                doc.XmlResolver = null;
                doc.LoadXml(procedure.InvokeXml);
                // The root element must be named invokeXml. Otherwise this is null and
                // AddProceduresToTreeNode throws on SelectNodes.
                XmlNode invokeXmlNode = doc.SelectSingleNode("invokeXml");
                this.AddProceduresToTreeNode(invokeXmlNode, procedureNode);
                // Only the top level is expanded; nested calls stay collapsed until the user opens
                // them.
                procedureNode.Expand();
            }
            else
            {
                // A procedure without invokeXml has no children to show, so its text marks it as a
                // provider call.
                procedureNode.Text += " (Provider Call)";
            }
        }

        /// <summary>
        /// Refreshes the tree.
        /// </summary>
        private void RefreshTree()
        {
            if (rootProcedure != null)
                LoadTree(rootProcedure);
        }

        /// <summary>
        /// Adds the procedures invoked in the execute and queue statements of the specified invokeXml, to the specified node.
        /// </summary>
        /// <param name="invokeXml">Invoke XML. This XmlNode must be a fragment of invokeXml supplied by the Framework.</param>
        /// <param name="node">The parent tree node of the current call.</param>
        private void AddProceduresToTreeNode(XmlNode invokeXml, TreeNode node)
        {
            bool isNestedProcedureCall = false;
            bool isTryCatchBlock = false;
            bool stopRecursion = false;
            string treeNodeTitle;
            string namespaceName = null;
            string procedureName = null;

            // Only direct children with these names are visited, in document order. Statements
            // nested deeper are reached only through the try/catch recursion.
            XmlNodeList invokeStatements = invokeXml.SelectNodes("execute|queue|select|transform|try|catch");
            foreach (XmlNode invokeStatement in invokeStatements)
            {
                // The flags live outside the loop, so they must be reset for every statement.
                // namespaceName and procedureName are read only when isNestedProcedureCall is set
                // for this statement.
                isTryCatchBlock = false;
                isNestedProcedureCall = false;
                stopRecursion = false;
                switch (invokeStatement.Name)
                {
                    case "try":
                    case "catch":
                        treeNodeTitle = invokeStatement.Name;
                        isTryCatchBlock = true;
                        break;
                    case "execute":
                    case "queue":
                        // An execute or queue element without a namespace or procedure attribute
                        // makes GetNamedItem return null, and reading Value then throws.
                        namespaceName = invokeStatement.Attributes.GetNamedItem("namespace").Value;
                        procedureName = invokeStatement.Attributes.GetNamedItem("procedure").Value;
                        // This text is used both for display and for the cycle check against
                        // ancestor titles below.
                        treeNodeTitle = namespaceName + "::" + procedureName;
                        isNestedProcedureCall = true;
                        break;
                    case "select":
                    case "transform":
                        treeNodeTitle = invokeStatement.Name;
                        break;
                    default:
                        treeNodeTitle = null;
                        break;
                }

                if (treeNodeTitle != null)
                {
                    TreeNode treeNode = new TreeNode(treeNodeTitle, 3, 3);
                    // The XmlElement tag is what lets AfterSelect send the statement's OuterXml.
                    treeNode.Tag = invokeStatement;
                    // The node is added before the ancestor walk so that treeNode.Parent is
                    // already set.
                    node.Nodes.Add(treeNode);

                    if (isNestedProcedureCall)
                    {
                        // If any ancestor carries the same "ns::proc" title, the call is shown but
                        // not expanded. For example, A::P calling B::Q calling A::P stops at the
                        // second A::P. Procedure nodes read "Execute ns::proc", so only call nodes
                        // and the top node can match.
                        TreeNode currentParent = treeNode.Parent;
                        while (currentParent != null)
                        {
                            if (currentParent.Text == treeNodeTitle)
                            {
                                stopRecursion = true;
                                break;
                            }
                            else
                                currentParent = currentParent.Parent;
                        }
                        if (!stopRecursion)
                        {
                            this.AddProceduresToTreeNode(treeNode, namespaceName, procedureName);
                            treeNode.Tag = invokeStatement;
                        }
                    }
                    else if (isTryCatchBlock)
                    {
                        // Try and catch blocks are expanded from their own child statements, with
                        // no procedure lookup.
                        this.AddProceduresToTreeNode(invokeStatement, treeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the procedures invoked in the execute and queue statements of the specified invokeXml, to the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="namespaceName">Name of the namespace.</param>
        /// <param name="procedureName">Name of the procedure.</param>
        private void AddProceduresToTreeNode(TreeNode node, string namespaceName, string procedureName)
        {
            // When the lookup returns null, the call node is left as a leaf.
            MpfProcedure procedure = Utilities.GetMpfProcedure(this.ApplicationObject, namespaceName, procedureName);
            if (procedure != null)
            {
                // The "Execute " prefix keeps these nodes from matching call titles in the cycle
                // check. Their MpfProcedure tag routes selection through the MpfProcedure branch
                // of AfterSelect.
                TreeNode newNode = new TreeNode(string.Format(CultureInfo.InvariantCulture, "Execute {0}::{1}", procedure.NamespaceName, procedure.ProcedureName), 3, 3);
                newNode.Tag = procedure;
                newNode.ToolTipText = procedure.Description;
                newNode.ForeColor = System.Drawing.Color.Blue;
                node.Nodes.Add(newNode);
                if (procedure.HasInvokeXml == true)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(procedure.InvokeXml);
                    XmlNode invokeXmlNode = doc.SelectSingleNode("invokeXml");
                    this.AddProceduresToTreeNode(invokeXmlNode, newNode);
                }
                else
                {
                    newNode.Text += " (Provider Call)";
                }
            }
        }
        /// <summary>
        /// Called when a procedure is selected in the tree.
        /// </summary>
        /// <param name="sender">The source of the Event.</param>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        private void OnProcedureSelected(object sender, ProcedureBrowserEventArgs e)
        {
            if (ProcedureSelected != null)
            {
                ProcedureSelected(sender, e);
            }
        }

        /// <summary>
        /// Handles the AfterSelect event of the treeView control.
        /// </summary>
        /// <param name="sender">The source of the Event.</param>
        /// <param name="e">An <see cref="TreeViewEventArgs"/> that contains the event data.</param>
        private void ProcedureTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Routing depends on the tag type. Statement nodes carry an XmlElement, and the top
            // and "Execute" nodes carry an MpfProcedure.
            if (e.Node.Tag is XmlElement)
            {
                // Only execute and queue nodes have "::" in their text. Try, catch, select and
                // transform nodes send the XML alone.
                if (e.Node.Text.Contains("::"))
                {
                    // Splitting on the character array splits at each ':'. "Ns::Proc" gives {"Ns",
                    // "", "Proc"}, hence indexes 0 and 2. A name that contains a colon would shift
                    // these.
                    string[] tagData = e.Node.Text.Split("::".ToCharArray());
                    // The constructor takes the procedure name before the namespace name, the
                    // reverse of the text order.
                    ProcedureBrowserEventArgs eventArgs = new ProcedureBrowserEventArgs(((XmlElement)e.Node.Tag).OuterXml, tagData[2], tagData[0]);
                    this.OnProcedureSelected(sender, eventArgs);
                    return;
                }
                this.OnProcedureSelected(sender, new ProcedureBrowserEventArgs(((XmlElement)e.Node.Tag).OuterXml));
                return;
            }
            else if (e.Node.Tag is MpfProcedure)
            {
                MpfProcedure proc = (MpfProcedure)e.Node.Tag;
                ProcedureBrowserEventArgs args = new ProcedureBrowserEventArgs(proc.InvokeXml, proc.ProcedureName, proc.NamespaceName);
                args.Procedure = proc;
                this.OnProcedureSelected(sender, args);
                return;
            }
            else if (e.Node.Tag != null)
            {
                if (e.Node.Text.Contains("::"))
                {
                    string[] tagData = e.Node.Text.Split("::".ToCharArray());
                    ProcedureBrowserEventArgs eventArgs = new ProcedureBrowserEventArgs(e.Node.Tag.ToString(), tagData[2], tagData[0]);
                    this.OnProcedureSelected(sender, eventArgs);
                    return;
                }
                this.OnProcedureSelected(sender, new ProcedureBrowserEventArgs(e.Node.Tag.ToString()));
                return;
            }
            
            this.OnProcedureSelected(sender, new ProcedureBrowserEventArgs(string.Empty));
        }

        /// <summary>
        /// Called when a procedure is doubleclicked in the tree.
        /// </summary>
        /// <param name="sender">The source of the Event.</param>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        private void OnProcedureDoubleClicked(object sender, ProcedureTreeNodeEventArgs e)
        {
            if (ProcedureDoubleClicked != null)
            {
                ProcedureDoubleClicked(sender, e);
            }
        }



        #endregion

        #region Tree MouseEvent Handlers

        /// <summary>
        /// Handles the MouseDoubleClick event of the ProcedureTree control.
        /// </summary>
        /// <param name="sender">The source of the Event.</param>
        /// <param name="e">An <see cref="MouseEventArgs"/> that contains the event data.</param>
        private void ProcedureTree_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point clickPoint = new Point(e.X, e.Y);
            TreeNode selectedNode = procedureTree.GetNodeAt(clickPoint);
            if (selectedNode != null)
            {
                // Setting SelectedNode raises AfterSelect when the selection changes, so
                // ProcedureSelected fires before ProcedureDoubleClicked.
                procedureTree.SelectedNode = selectedNode;
                if (null != selectedNode.Tag)
                {
                    // Only nodes tagged with an MpfProcedure raise the double-click event; call
                    // and block nodes do not.
                    if (selectedNode.Tag is MpfProcedure)
                    {
                        OnProcedureDoubleClicked(sender, new ProcedureTreeNodeEventArgs((MpfProcedure)selectedNode.Tag));
                    }
                }
            }
        }

        /// <summary>
        /// Handles the MouseUp event of the ProcedureTree control.
        /// </summary>
        /// <param name="sender">The source of the Event.</param>
        /// <param name="e">An <see cref="MouseEventArgs"/> that contains the event data.</param>
        private void ProcedureTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click does not change the TreeView selection by itself, so the node
                // under the pointer is selected here first.
                Point clickPoint = new Point(e.X, e.Y);
                TreeNode selectedNode = procedureTree.GetNodeAt(clickPoint);
                if (selectedNode != null)
                {
                    procedureTree.SelectedNode = selectedNode;
                    this.RightClickedNode = selectedNode;
                    if (null != selectedNode.Tag)
                    {
                        if (selectedNode.Tag is MpfProcedure)
                        {
                            // Availability is set before Show so the menu reflects the clicked
                            // procedure. clickPoint is in tree client coordinates, which matches
                            // Show's control argument.
                            SetContextMenuAvailability((MpfProcedure)selectedNode.Tag);
                            this.procedureContextMenu.Show(this.procedureTree, clickPoint);
                        }
                    }
                }
            }
        }

        #endregion

        #region Drag and Drop Functionality

        /// <summary>
        /// Items the drag.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.ItemDragEventArgs"/> instance containing the event data.</param>
        private void ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e != null)
            {
                if (e.Item is TreeNode)
                {
                    if ((e.Item as TreeNode).Tag is MpfProcedure)
                    {
                        // The dragged text is an execute statement for the procedure. It merges
                        // data into executeData before the call and inserts executeData back into
                        // data after it.
                        string drag = "<execute namespace=\"{0}\" procedure=\"{1}\">" +
                                          "<before source=\"data\" destination=\"executeData\" mode=\"merge\" />" +
                                          "<after source=\"executeData\" destination=\"data\" mode=\"insert\" />" +
                                      "</execute>";
                        MpfProcedure current = (MpfProcedure)((TreeNode)e.Item).Tag;
                        drag = string.Format(CultureInfo.InvariantCulture, drag, new object[] { current.NamespaceName, current.ProcedureName });
                        this.DoDragDrop(Utilities.PrettyPrint(drag), DragDropEffects.Copy);
                    }
                }
            }

        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcedureBrowser));
            this.procedureTree = new System.Windows.Forms.TreeView();
            this.mpfImages = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // procedureTree
            // 
            this.procedureTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.procedureTree.ImageIndex = 3;
            this.procedureTree.ImageList = this.mpfImages;
            this.procedureTree.Location = new System.Drawing.Point(0, 0);
            this.procedureTree.Name = "procedureTree";
            this.procedureTree.SelectedImageIndex = 3;
            this.procedureTree.Size = new System.Drawing.Size(180, 314);
            this.procedureTree.TabIndex = 0;
            this.procedureTree.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ProcedureTree_MouseDoubleClick);
            this.procedureTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ProcedureTree_AfterSelect);
            this.procedureTree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ProcedureTree_MouseUp);
            this.procedureTree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ItemDrag);
            // 
            // mpfImages
            // 
            this.mpfImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mpfImages.ImageStream")));
            this.mpfImages.TransparentColor = System.Drawing.Color.Lime;
            this.mpfImages.Images.SetKeyName(0, "ProvNS.bmp");
            this.mpfImages.Images.SetKeyName(1, "Namespaces.bmp");
            this.mpfImages.Images.SetKeyName(2, "NSRoot.bmp");
            this.mpfImages.Images.SetKeyName(3, "Procedure.bmp");
            // 
            // ProcedureBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.procedureTree);
            this.Name = "ProcedureBrowser";
            this.Size = new System.Drawing.Size(180, 314);
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// The event arguments object for the ProcedureBrowser ProcedureSelected and ProcedureDoubleClicked events
    /// </summary>
    public class ProcedureBrowserEventArgs : EventArgs
    {
        private string procedureContent; //invokeXml
        private string procedureName; //procedure
        private string namespaceName; //namespace of procedure
        private MpfProcedure mpfProcedure; //mpfProcedure

        /// <summary>
        /// constructor for if you only have the procedure content.
        /// </summary>
        /// <param name="content">The content.</param>
        public ProcedureBrowserEventArgs(string content)
        {
            this.procedureContent = content;
        }

        /// <summary>
        /// constructor for if you have the procedure content, the procedure name, and the namespace name
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <param name="namespaceName">Name of the namespace.</param>
        public ProcedureBrowserEventArgs(string content, string procedureName, string namespaceName)
        {
            this.procedureContent = content;
            this.procedureName = procedureName;
            this.namespaceName = namespaceName;
        }

        /// <summary>
        /// Gets or sets the procedure content (invokeXml).
        /// </summary>
        /// <value>The procedure content.</value>
        public string ProcedureContent
        {
            get
            {
                return procedureContent;
            }
            set
            {
                procedureContent = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the procedure.
        /// </summary>
        /// <value>The name of the procedure.</value>
        public string ProcedureName
        {
            get
            {
                return procedureName;
            }
            set
            {
                procedureName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the namespace.
        /// </summary>
        /// <value>The name of the namespace.</value>
        public string NamespaceName
        {
            get
            {
                return namespaceName;
            }
            set
            {
                namespaceName = value;
            }
        }

        /// <summary>
        /// Gets or sets the MpfProcedure.
        /// </summary>
        /// <value>The procedure.</value>
        public MpfProcedure Procedure
        {
            get
            {
                return mpfProcedure;
            }
            set
            {
                mpfProcedure = value;
            }
        }
    }

    /// <summary>
    /// Custom Type Descriptor object.  Used for communication from the Solution Explorer to the Property grid.
    /// </summary>
    internal class SelectionProperties : CustomTypeDescriptor
    {
        private string namespaceName = string.Empty;
        private int namespaceId = -1;
        public SelectionProperties(string namespaceName, int namespaceId)
        {
            this.namespaceName = namespaceName;
            this.namespaceId = namespaceId;
        }

        /// <summary>
        /// PropertyGrid reads these attributes for labels, grouping and help text. There are no
        /// setters, so the values appear read-only.
        /// </summary>
        [DisplayName("Namespace Name")]
        [Category("General")]
        [Description("Name of the Namespace as exposed to Provisioning Manager")]
        public string NamespaceName
        {
            get { return namespaceName; }
        }

        [DisplayName("Namespace Id")]
        [Description("Guids used to uniquely identify the window type.")]
        [Category("Advanced")]
        public int NamespaceId
        {
            get { return namespaceId; }
        }
        protected override string ComponentName
        {
            get { return NamespaceName; }
        }

    }
}
#pragma warning restore 1591
