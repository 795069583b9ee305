using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Provisioning.Sdk.Addin.Properties;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// This class is used to show a TreeView of the namespaces and procedures of a provisioning site.
    /// </summary>
    public class NamespaceExplorer : MpfToolWindowControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The tree of namespaces and procedures.
        /// </summary>
        private System.Windows.Forms.TreeView namespaceTree;

        /// <summary>
        /// The images used by the tree.
        /// </summary>
        private System.Windows.Forms.ImageList mpfImages;

        /// <summary>
        /// The list of provisioning sites.
        /// </summary>
        private System.Windows.Forms.ComboBox provSiteList;

        /// <summary>
        /// The refresh button.
        /// </summary>
        private System.Windows.Forms.Button refreshButton;

        /// <summary>
        /// The panel holding the site list and the refresh button.
        /// </summary>
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// The context menu shown for namespaces.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip namespaceContextMenu;

        /// <summary>
        /// The delete namespace menu item.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem deleteNamespaceMenuItem;

        /// <summary>
        /// Occurs when a node is selected in the namespace browser.
        /// </summary>
        [Description("Occurs when a node is selected in the namespace browser")]
        internal event EventHandler<NamespaceBrowserEventArgs> NamespaceSelected;

        /// <summary>
        /// Occurs when the user requests a refresh of the namespace tree.
        /// </summary>
        [Description("Occurs when the user requests a refresh of the namespace tree")]
        internal event EventHandler<EventArgs> TreeRefreshed;

        /// <summary>
        /// Initializes a new instance of the <see cref="NamespaceExplorer"/> class.
        /// </summary>
        public NamespaceExplorer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Loads the provisioning sites.
        /// </summary>
        internal void LoadProvisioningSites()
        {
            // Appends without clearing the list, so each call adds the registered site names
            // again.
            this.provSiteList.Items.AddRange(Utilities.GetRegisteredMpfSiteNames(this.ApplicationObject).ToArray());

            // Auto-select the first item if the list only contains 1 item
            if (this.provSiteList.Items.Count == 1)
            {
                // With zero sites nothing is selected, and LoadTree then falls back to
                // GetMpfSiteName.
                this.provSiteList.SelectedIndex = 0;
            }
            else if (this.provSiteList.Items.Count > 1)
            {
                string currentSiteName = Utilities.GetMpfSiteName(this.ApplicationObject);

                try
                {
                    // IndexOf gives -1 when the current site is not in the list; Math.Max turns
                    // that into 0, the first site.
                    this.provSiteList.SelectedIndex = Math.Max(this.provSiteList.Items.IndexOf(currentSiteName), 0);
                }
                catch
                {
                    // Any failure while selecting also falls back to the first site.
                    this.provSiteList.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Refreshes the tree.
        /// </summary>
        internal void RefreshTree()
        {
            this.Cursor = Cursors.WaitCursor;
            this.LoadTree();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Selects the procedure by name.
        /// </summary>
        /// <param name="procedure">The procedure to select.</param>
        internal void SelectProcedureByName(MpfProcedure procedure)
        {
            // Collapsing first leaves only the path to the found procedure expanded.
            this.namespaceTree.CollapseAll();

            // Nodes[0] is the "Namespaces" root that LoadTree adds, so the tree must already be
            // loaded. Namespace nodes are keyed by the invariant-culture ID string, the same key
            // LoadTree uses.
            TreeNode[] namespaceNode = this.namespaceTree.Nodes[0].Nodes.Find(procedure.NamespaceId.ToString(CultureInfo.InvariantCulture), true);

            if (namespaceNode.Length > 0)
            {
                namespaceNode[0].Expand();

                // Procedure nodes are keyed by procedure name. If names repeat, the first match is
                // selected.
                TreeNode[] procedureNode = namespaceNode[0].Nodes.Find(procedure.ProcedureName, true);

                if (procedureNode.Length > 0)
                {
                    // Setting SelectedNode raises AfterSelect, so NamespaceSelected fires for this
                    // procedure.
                    this.namespaceTree.SelectedNode = procedureNode[0];
                    procedureNode[0].EnsureVisible();
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles the AfterSelect event of the namespaceTree control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.TreeViewEventArgs"/> instance containing the event data.</param>
        private void NamespaceTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // Did we get a namespace element?
            if (e.Node.Tag != null)
            {
                // A tag of any other type raises no event at all.
                if (e.Node.Tag is MpfProcedure)
                {
                    this.OnNamespaceSelected(sender, new NamespaceBrowserEventArgs((MpfProcedure)e.Node.Tag));
                }
                else if (e.Node.Tag is MpfNamespace)
                {
                    this.OnNamespaceSelected(sender, new NamespaceBrowserEventArgs((MpfNamespace)e.Node.Tag));
                }
            }
            else
            {
                // Only the root node has a null Tag, so handlers receive arguments with neither
                // value set.
                this.OnNamespaceSelected(sender, new NamespaceBrowserEventArgs());
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Handles the Click event of the refreshButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            // Refresh the namespace tree
            this.RefreshTree();

            // Force a call to onProjectRefreshed, as the user's selection, if one exists, may no longer be available
            this.OnTreeRefreshed(sender, e);
        }

        /// <summary>
        /// Handles the MouseUp event of the namespaceTree control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void NamespaceTree_MouseUp(object sender, MouseEventArgs e)
        {
            // User right clicked?
            if (e.Button == MouseButtons.Right)
            {
                Point point = new Point(e.X, e.Y);
                TreeNode node = this.namespaceTree.GetNodeAt(point);

                // Autoselect the right clicked node
                if (node != null)
                {
                    // Selecting before showing the menu raises AfterSelect, so listeners see the
                    // right-clicked item first.
                    this.namespaceTree.SelectedNode = node;
                    this.RightClickedNode = node;

                    // Is this a procedure (but not a namespace element?)
                    if (node.Tag != null)
                    {
                        // Matching is on the exact runtime type name, so subclasses or a renamed
                        // type or namespace would show no menu.
                        switch (node.Tag.GetType().ToString())
                        {
                            case "Microsoft.Provisioning.Sdk.Addin.MpfNamespace":
                                this.namespaceContextMenu.Show(this.namespaceTree, point);
                                break;
                            case "Microsoft.Provisioning.Sdk.Addin.MpfProcedure":
                                this.SetContextMenuAvailability((MpfProcedure)node.Tag);
                                this.procedureContextMenu.Show(this.namespaceTree, point);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the deleteNamespaceMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DeleteNamespaceMenuItem_Click(object sender, EventArgs e)
        {
            // The node comes from the latest right-click in NamespaceTree_MouseUp. It is cleared
            // at the end whatever the outcome.
            if (this.RightClickedNode != null && this.RightClickedNode.Tag != null)
            {
                if (this.RightClickedNode.Tag is MpfNamespace)
                {
                    // On failure the tree is left as it was and only an error box is shown.
                    if (Utilities.RemoveNamespace(this.ApplicationObject, ((MpfNamespace)this.RightClickedNode.Tag).NamespaceID))
                    {
                        // TreeRefreshed is not raised here; only the refresh button raises it.
                        this.RefreshTree();
                    }
                    else
                    {
                        MessageBox.Show(
                            Resources.NamespaceExplorerUnableToRemoveNamespace,
                            Resources.SdkAlertTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
            }

            this.RightClickedNode = null;
        }

        /// <summary>
        /// Loads the tree.
        /// </summary>
        private void LoadTree()
        {
            // Clear the tree
            this.namespaceTree.Nodes.Clear();

            // Get the selected site name
            string siteName = string.Empty;
            // An empty item text counts as no selection, and the configured site name is used
            // instead.
            if (this.provSiteList.SelectedItem != null && this.provSiteList.SelectedItem.ToString().Length > 0)
            {
                siteName = this.provSiteList.SelectedItem.ToString();
            }
            else
            {
                siteName = Utilities.GetMpfSiteName(this.ApplicationObject);
            }

            // Add the root node
            TreeNode root = this.namespaceTree.Nodes.Add("Namespaces");

            // Loop through all the namespaces in the system
            List<MpfNamespace> provNamespaces = Utilities.GetNamespaceObjects(this.ApplicationObject, siteName);

            // Namespace nodes use image 0 (ProvNS.bmp) for provider namespaces and image 1
            // (Namespaces.bmp) otherwise. Their key is the ID string that SelectProcedureByName
            // searches.
            foreach (MpfNamespace provNamespace in provNamespaces)
            {
                // Add a child node for this namespace (set icons based on whether it's a provider's namespace)
                TreeNode thisNode = root.Nodes.Add(
                    provNamespace.NamespaceID.ToString(CultureInfo.InvariantCulture),
                    provNamespace.NamespaceName,
                    provNamespace.IsProviderNamespace ? 0 : 1,
                    provNamespace.IsProviderNamespace ? 0 : 1);

                // Load procedures into this child node
                LoadProcedures(thisNode, provNamespace);

                // AfterSelect, MouseUp and DeleteNamespaceMenuItem_Click decide what a node is
                // from the type of its Tag.
                thisNode.Tag = provNamespace;
                thisNode.ToolTipText = provNamespace.NamespaceName;
            }

            // Only the root is expanded, so namespace nodes start collapsed.
            root.Expand();
        }

        /// <summary>
        /// Loads the procedures.
        /// </summary>
        /// <param name="node">The node under which these procedures apply.</param>
        /// <param name="mpfNamespace">The mpf namespace.</param>
        private static void LoadProcedures(TreeNode node, MpfNamespace mpfNamespace)
        {
            // Each procedure node uses its name as both key and text, and image 3 (Procedure.bmp).
            // The tag marks it as a procedure for selection, context menus and dragging.
            foreach (MpfProcedure procedure in mpfNamespace.Procedures)
            {
                // Add a child node for each procedure
                TreeNode thisNode = node.Nodes.Add(procedure.ProcedureName, procedure.ProcedureName, 3, 3);
                thisNode.Tag = procedure;
                thisNode.ToolTipText = procedure.ProcedureName;
            }
        }

        /// <summary>
        /// Called when a namespace browser item is selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnNamespaceSelected(object sender, NamespaceBrowserEventArgs e)
        {
            // Null when nothing has subscribed.
            if (this.NamespaceSelected != null)
            {
                this.NamespaceSelected(sender, e);
            }
        }

        /// <summary>
        /// Called when the user requests the tree to be refreshed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnTreeRefreshed(object sender, EventArgs e)
        {
            // Null when nothing has subscribed.
            if (this.TreeRefreshed != null)
            {
                this.TreeRefreshed(sender, e);
            }
        }

        /// <summary>
        /// Handles the drag event of the namespaceTree control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.ItemDragEventArgs"/> instance containing the event data.</param>
        private void ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only procedure nodes start a drag; the root and namespace nodes are ignored.
            if (e != null && e.Item is TreeNode && ((TreeNode)e.Item).Tag is MpfProcedure)
            {
                // {0} is the namespace name and {1} the procedure name. For example, namespace
                // "NS" and procedure "P" give <execute namespace="NS" procedure="P"> followed by
                // the before and after elements.
                const string PrototypeMarkup =
                    @"<execute namespace=""{0}"" procedure=""{1}"">" +
                        @"<before source=""data"" destination=""executeData"" mode=""merge"" />" +
                        @"<after source=""executeData"" destination=""data"" mode=""insert"" />" +
                    "</execute>";

                MpfProcedure procedure = (MpfProcedure)((TreeNode)e.Item).Tag;

                string requestMarkup = string.Format(
                    CultureInfo.InvariantCulture,
                    PrototypeMarkup,
                    procedure.NamespaceName,
                    procedure.ProcedureName);

                // The drop data is the pretty-printed markup string, offered for copy only.
                this.DoDragDrop(Utilities.PrettyPrint(requestMarkup), DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NamespaceExplorer));
            this.namespaceTree = new System.Windows.Forms.TreeView();
            this.mpfImages = new System.Windows.Forms.ImageList(this.components);
            this.provSiteList = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.refreshButton = new System.Windows.Forms.Button();
            this.namespaceContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteNamespaceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1.SuspendLayout();
            this.namespaceContextMenu.SuspendLayout();
            this.SuspendLayout();

            // namespaceTree
            this.namespaceTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.namespaceTree.ImageIndex = 2;
            this.namespaceTree.ImageList = this.mpfImages;
            this.namespaceTree.Location = new System.Drawing.Point(0, 23);
            this.namespaceTree.Name = "namespaceTree";
            this.namespaceTree.SelectedImageIndex = 2;
            this.namespaceTree.ShowNodeToolTips = true;
            this.namespaceTree.Size = new System.Drawing.Size(186, 334);
            this.namespaceTree.TabIndex = 1;
            this.namespaceTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.NamespaceTree_AfterSelect);
            this.namespaceTree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.NamespaceTree_MouseUp);
            this.namespaceTree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ItemDrag);

            // mpfImages
            this.mpfImages.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("mpfImages.ImageStream");
            this.mpfImages.TransparentColor = System.Drawing.Color.Lime;
            this.mpfImages.Images.SetKeyName(0, "ProvNS.bmp");
            this.mpfImages.Images.SetKeyName(1, "Namespaces.bmp");
            this.mpfImages.Images.SetKeyName(2, "NSRoot.bmp");
            this.mpfImages.Images.SetKeyName(3, "Procedure.bmp");

            // provSiteList
            this.provSiteList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.provSiteList.FormattingEnabled = true;
            this.provSiteList.Location = new System.Drawing.Point(0, 0);
            this.provSiteList.Name = "provSiteList";
            this.provSiteList.Size = new System.Drawing.Size(163, 21);
            this.provSiteList.TabIndex = 1;

            // panel1
            this.panel1.Controls.Add(this.provSiteList);
            this.panel1.Controls.Add(this.refreshButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(186, 23);
            this.panel1.TabIndex = 0;

            // refreshButton
            this.refreshButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.refreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.refreshButton.Image = (System.Drawing.Image)resources.GetObject("refreshButton.Image");
            this.refreshButton.Location = new System.Drawing.Point(167, 3);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(16, 16);
            this.refreshButton.TabIndex = 2;
            this.refreshButton.TabStop = false;
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.RefreshButton_Click);

            // namespaceContextMenu
            this.namespaceContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.deleteNamespaceMenuItem });
            this.namespaceContextMenu.Name = "namespaceContextMenu";
            this.namespaceContextMenu.Size = new System.Drawing.Size(117, 26);

            // deleteNamespaceMenuItem
            this.deleteNamespaceMenuItem.Image = Resources.Delete;
            this.deleteNamespaceMenuItem.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.deleteNamespaceMenuItem.Name = "deleteNamespaceMenuItem";
            this.deleteNamespaceMenuItem.Size = new System.Drawing.Size(116, 22);
            this.deleteNamespaceMenuItem.Text = Resources.MenuNameDelete;
            this.deleteNamespaceMenuItem.Click += new System.EventHandler(this.DeleteNamespaceMenuItem_Click);

            // NamespaceExplorer
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.namespaceTree);
            this.Controls.Add(this.panel1);
            this.Name = "NamespaceExplorer";
            this.Size = new System.Drawing.Size(186, 357);
            this.panel1.ResumeLayout(false);
            this.namespaceContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
