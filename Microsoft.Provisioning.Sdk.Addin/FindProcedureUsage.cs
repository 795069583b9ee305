/*
 * A tool window control that lists, in a tree, the procedures that call a procedure given by its
 * namespace and name. The Find button passes the text of both boxes and the application object to
 * Utilities.GetCallingProcedures. It adds one node per result and tags that node with its
 * MpfProcedure. The mouse handlers act only on tagged nodes. A double-click raises
 * ProcedureDoubleClicked with the node's procedure. A right-click selects the node, records it as
 * the right-clicked node, sets which menu items apply to it, and opens the procedure context menu.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Provisioning.Sdk.Addin.Properties;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Finds the procedures whose invokeXml calls a procedure.
    /// </summary>
    public class FindProcedureUsage : MpfToolWindowControl
    {
        /// <summary>
        /// Owns the image list, which is created with this container, so Dispose releases the
        /// images together with the control.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel searchPanel;
        private System.Windows.Forms.Label namespaceLabel;
        private System.Windows.Forms.TextBox namespaceTextBox;
        private System.Windows.Forms.Label procedureLabel;
        private System.Windows.Forms.TextBox procedureTextBox;
        private System.Windows.Forms.Button findButton;
        private System.Windows.Forms.TreeView resultsTree;
        /// <summary>
        /// The images are indexed by position; index 3 is the procedure image that every result
        /// node uses.
        /// </summary>
        private System.Windows.Forms.ImageList mpfImages;

        /// <summary>
        /// Occurs when a procedure is double-clicked in the results list.
        /// </summary>
        [Description("Occurs when a procedure is double-clicked in the results list")]
        internal event EventHandler<ProcedureTreeNodeEventArgs> ProcedureDoubleClicked;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindProcedureUsage"/> class.
        /// </summary>
        public FindProcedureUsage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the namespace of the procedure to find.
        /// </summary>
        internal string NamespaceName
        {
            // Reads the text box directly, so the search uses exactly what was typed, with no
            // trimming.
            get { return this.namespaceTextBox.Text; }
            set { this.namespaceTextBox.Text = value; }
        }

        /// <summary>
        /// Gets or sets the name of the procedure to find.
        /// </summary>
        internal string ProcedureName
        {
            get { return this.procedureTextBox.Text; }
            set { this.procedureTextBox.Text = value; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is null if InitializeComponent never ran; managed parts are released only
            // when disposing is true.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles the Click event of the findButton control: lists the procedures that call the procedure.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void FindButton_Click(object sender, EventArgs e)
        {
            // The wait cursor shows during the lookup, and the results of any earlier search are
            // cleared first.
            this.Cursor = Cursors.WaitCursor;
            this.resultsTree.Nodes.Clear();

            // An empty result leaves the tree empty, with no message.
            foreach (MpfProcedure procedure in Utilities.GetCallingProcedures(this.ApplicationObject, this.NamespaceName, this.ProcedureName))
            {
                // Gives the title namespace::procedure, e.g. namespace Ns and procedure Proc give
                // Ns::Proc; the title is also the node's key.
                string title = string.Format(CultureInfo.InvariantCulture, "{0}::{1}", procedure.NamespaceName, procedure.ProcedureName);
                // Image 3 is used for both the selected and the unselected state of the node.
                TreeNode procedureNode = this.resultsTree.Nodes.Add(title, title, 3, 3);
                // The tag lets both mouse handlers recognise a result node and pass on its
                // procedure.
                procedureNode.Tag = procedure;
                // The description shows as a tooltip because ShowNodeToolTips is set on the tree.
                procedureNode.ToolTipText = procedure.Description;
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the resultsTree control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void ResultsTree_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // GetNodeAt finds the node under the pointer; that node can differ from the selected
            // node, or be null over empty space.
            TreeNode selectedNode = this.resultsTree.GetNodeAt(new Point(e.X, e.Y));
            if (selectedNode != null && selectedNode.Tag is MpfProcedure)
            {
                // The node is selected before the event is raised, so the tree highlights the
                // procedure being opened.
                this.resultsTree.SelectedNode = selectedNode;
                // With no subscribers nothing more happens; otherwise handlers receive the tree,
                // not this control, as the sender.
                if (this.ProcedureDoubleClicked != null)
                {
                    this.ProcedureDoubleClicked(sender, new ProcedureTreeNodeEventArgs((MpfProcedure)selectedNode.Tag));
                }
            }
        }

        /// <summary>
        /// Handles the MouseUp event of the resultsTree control: a right click opens the procedure menu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void ResultsTree_MouseUp(object sender, MouseEventArgs e)
        {
            // Only the right button acts; other buttons keep the tree's default handling.
            if (e.Button == MouseButtons.Right)
            {
                Point clickPoint = new Point(e.X, e.Y);
                TreeNode selectedNode = this.resultsTree.GetNodeAt(clickPoint);
                if (selectedNode != null && selectedNode.Tag is MpfProcedure)
                {
                    // Selects the node, records it, and enables the menu items for its procedure
                    // before showing the menu; the point is in tree coordinates, as Show expects.
                    this.resultsTree.SelectedNode = selectedNode;
                    this.RightClickedNode = selectedNode;
                    this.SetContextMenuAvailability((MpfProcedure)selectedNode.Tag);
                    this.procedureContextMenu.Show(this.resultsTree, clickPoint);
                }
            }
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindProcedureUsage));
            this.searchPanel = new System.Windows.Forms.Panel();
            this.namespaceLabel = new System.Windows.Forms.Label();
            this.namespaceTextBox = new System.Windows.Forms.TextBox();
            this.procedureLabel = new System.Windows.Forms.Label();
            this.procedureTextBox = new System.Windows.Forms.TextBox();
            this.findButton = new System.Windows.Forms.Button();
            this.resultsTree = new System.Windows.Forms.TreeView();
            this.mpfImages = new System.Windows.Forms.ImageList(this.components);
            this.searchPanel.SuspendLayout();
            this.SuspendLayout();

            // namespaceLabel
            this.namespaceLabel.AutoSize = true;
            this.namespaceLabel.Location = new System.Drawing.Point(3, 6);
            this.namespaceLabel.Name = "namespaceLabel";
            this.namespaceLabel.TabIndex = 0;
            this.namespaceLabel.Text = Resources.FindProcUsageLabelNamespace;

            // namespaceTextBox
            this.namespaceTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.namespaceTextBox.Location = new System.Drawing.Point(70, 3);
            this.namespaceTextBox.Name = "namespaceTextBox";
            this.namespaceTextBox.Size = new System.Drawing.Size(113, 20);
            this.namespaceTextBox.TabIndex = 1;

            // procedureLabel
            this.procedureLabel.AutoSize = true;
            this.procedureLabel.Location = new System.Drawing.Point(3, 32);
            this.procedureLabel.Name = "procedureLabel";
            this.procedureLabel.TabIndex = 2;
            this.procedureLabel.Text = Resources.FindProcUsageLabelProcedure;

            // procedureTextBox
            this.procedureTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.procedureTextBox.Location = new System.Drawing.Point(70, 29);
            this.procedureTextBox.Name = "procedureTextBox";
            this.procedureTextBox.Size = new System.Drawing.Size(113, 20);
            this.procedureTextBox.TabIndex = 3;

            // findButton
            this.findButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.findButton.Location = new System.Drawing.Point(108, 55);
            this.findButton.Name = "findButton";
            this.findButton.Size = new System.Drawing.Size(75, 23);
            this.findButton.TabIndex = 4;
            this.findButton.Text = Resources.FindProcUsageButtonFind;
            this.findButton.UseVisualStyleBackColor = true;
            this.findButton.Click += new System.EventHandler(this.FindButton_Click);

            // searchPanel
            this.searchPanel.Controls.Add(this.namespaceLabel);
            this.searchPanel.Controls.Add(this.namespaceTextBox);
            this.searchPanel.Controls.Add(this.procedureLabel);
            this.searchPanel.Controls.Add(this.procedureTextBox);
            this.searchPanel.Controls.Add(this.findButton);
            this.searchPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.searchPanel.Location = new System.Drawing.Point(0, 0);
            this.searchPanel.Name = "searchPanel";
            this.searchPanel.Size = new System.Drawing.Size(186, 82);
            this.searchPanel.TabIndex = 0;

            // resultsTree
            this.resultsTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resultsTree.ImageIndex = 3;
            this.resultsTree.ImageList = this.mpfImages;
            this.resultsTree.Location = new System.Drawing.Point(0, 82);
            this.resultsTree.Name = "resultsTree";
            this.resultsTree.SelectedImageIndex = 3;
            this.resultsTree.ShowNodeToolTips = true;
            this.resultsTree.Size = new System.Drawing.Size(186, 275);
            this.resultsTree.TabIndex = 1;
            this.resultsTree.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ResultsTree_MouseDoubleClick);
            this.resultsTree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ResultsTree_MouseUp);

            // mpfImages
            this.mpfImages.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("mpfImages.ImageStream");
            this.mpfImages.TransparentColor = System.Drawing.Color.Lime;
            this.mpfImages.Images.SetKeyName(0, "ProvNS.bmp");
            this.mpfImages.Images.SetKeyName(1, "Namespaces.bmp");
            this.mpfImages.Images.SetKeyName(2, "NSRoot.bmp");
            this.mpfImages.Images.SetKeyName(3, "Procedure.bmp");

            // FindProcedureUsage
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.resultsTree);
            this.Controls.Add(this.searchPanel);
            this.Name = "FindProcedureUsage";
            this.Size = new System.Drawing.Size(186, 357);
            this.searchPanel.ResumeLayout(false);
            this.searchPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
