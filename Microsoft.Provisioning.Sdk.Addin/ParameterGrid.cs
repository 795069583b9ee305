/*
 * Shows a request object generated from an XML schema in a property grid and converts between that
 * object and an XmlDocument. Setting Schema calls RequestCodeGenerator.GenerateClasses, keeps the
 * result in Objects and selects the first generated object. If generation returns null or nothing,
 * it selects a placeholder instead. Document serializes the selected object with XmlSerializer on
 * each read and deserializes into the selected object's type on each write, so Schema must be set
 * before Document. Each edited property value raises DocumentChanged.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.IO;
using System;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Represents a property grid control that displays extended details for objects
    /// as heiarchical lists.
    /// </summary>
    public class ParameterGrid : PropertyGrid
    {
        private XmlSchema schema;
        private XmlDocument document;
        /// <summary>
        /// Generated classes keyed by name; the item at index 0 supplies the object shown in the
        /// grid.
        /// </summary>
        private ObjectCollection objectCollection = new ObjectCollection();

        #region Event
        private EventHandler DocumentChangedHandler;

        /// <summary>
        /// Occurs when a property value in the grid changes
        /// </summary>
        public event EventHandler DocumentChanged
        {
            add { DocumentChangedHandler += value; }
            remove { DocumentChangedHandler -= value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the ParameterGrid control
        /// </summary>
        public ParameterGrid()
        {
            this.InitializeComponent();
        }
        #endregion


        #region Event controller methods

        /// <summary>
        /// Raises the DocumentChanged event
        /// </summary>
        protected void OnDocumentChanged()
        {
            if (DocumentChangedHandler != null)
            {
                DocumentChangedHandler(this, EventArgs.Empty);
            }
        }

        protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
        {
            // The base call comes first and raises PropertyValueChanged, so its handlers run
            // before DocumentChanged subscribers.
            base.OnPropertyValueChanged(e);
            this.OnDocumentChanged();
        }
        #endregion

        #region XmlHelpers
        private void SaveXmlDocument()
        {
            // Cleared up front so that a missing selection or a serialization failure leaves
            // Document returning null.
            document = null;
            if (SelectedObject == null)
            {
                return;
            }

            Type type = SelectedObject.GetType();
            StringWriter stringWriter = new StringWriter();

            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                // Indented output; disposing the writer flushes it before the StringWriter text is
                // read below.
                using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
                {
                    writer.Formatting = Formatting.Indented;
                    serializer.Serialize(writer, SelectedObject);
                }

            }
            catch (Exception exception)
            {
                // Errors are shown to the user and swallowed, which gives a null document instead
                // of an exception.
                MessageBox.Show(exception.Message);
                return;
            }


            document = new XmlDocument();
            document.LoadXml(stringWriter.ToString());
        }

        private void LoadXmlDocument()
        {
            if (this.document == null)
            {
                // Assigning a null document clears the grid.
                this.SelectedObject = null;
                return;
            }

            // The current selection's runtime type is the deserialization target, so with nothing
            // selected the document is ignored.
            if (SelectedObject == null)
            {
                return;
            }


            Type type = SelectedObject.GetType();
            object obj = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                using (StringReader reader = new StringReader(document.OuterXml))
                {
                    obj = serializer.Deserialize(reader);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                // On failure the previously selected object stays in the grid.
                return;
            }


            SelectedObject= obj;
            ExpandAllGridItems();

        }

        #endregion

        #region Private Helpers

        private void RegenerateClasses()
        {
            if (objectCollection != null)
            {
                objectCollection.Clear();
            }

            // A null result selects UnableToGenerateClass, and an empty collection selects
            // NoParametersNeeded.
            objectCollection = RequestCodeGenerator.GenerateClasses(schema);
            if (objectCollection == null)
            {
                SelectedObject = new UnableToGenerateClass();
                return;
            }
            else if (objectCollection.Count == 0)
            {
                SelectedObject = new NoParametersNeeded();
                return;
            }

            if ((objectCollection != null) && (objectCollection.Count > 0))
            {
                SelectedObject = objectCollection[0].Object;
            }


        }

        #endregion

        #region Properties
        /// <summary>
        /// Contains a reference to the XML Schema document
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public XmlSchema Schema
        {
            get { return this.schema; }
            set
            {
                // Assigning the same schema instance again skips regeneration, so the grid keeps
                // its current values.
                if (this.schema == value)
                {
                    return;
                }
                this.schema = value;
                if (this.schema == null)
                {
                    SelectedObject = null;
                    return;
                }

                RegenerateClasses();
            }
        }

        /// <summary>
        /// Contains a reference to the XML Document that holds the request
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public XmlDocument Document
        {
            get
            {
                // Serialized on every read, so each get builds a new XmlDocument that reflects the
                // current edits.
                SaveXmlDocument();
                return document;
            }
            set
            {
                document = value;
                LoadXmlDocument();
            }
        }

        /// <summary>
        /// Contains a collection of ObjectItems, which can be used to construct a TreeView that mimics the
        /// hierarchy of the item(s) in the Parameter Grid propetyGrid
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectCollection Objects
        {
            get { return objectCollection; }
            set { objectCollection = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Creates a new instance of the class that is referred to by currently selected property in
        /// the Parameters Grid
        /// </summary>
        /// <returns>An instance of the class</returns>
        public object CreateInstanceOfSelectedItem()
        {
            // Returns null when nothing is selected, when the property already holds a value, or
            // when its type has no public parameterless constructor. Otherwise the new instance is
            // stored in the parent object and the row is expanded.
            if (SelectedGridItem == null)
            {
                return null;
            }
            GridItem gridItem = SelectedGridItem;

            object parentItem = gridItem.Parent.Value;
            object value = gridItem.Value;

            if (value != null)
            {
                return null;
            }

            Type type = gridItem.PropertyDescriptor.PropertyType;
            // Example: a null string property returns null here, because String has no
            // parameterless constructor.
            if (type.GetConstructor(new Type[] { }) == null)
            {
                return null;
            }
            object newObj = Activator.CreateInstance(type);
           
            // The descriptor writes into the parent grid item's value, which is the object that
            // owns the property.
            gridItem.PropertyDescriptor.SetValue(parentItem, newObj);
            gridItem.Expanded = true;
            return newObj;
        }


        #endregion

        #region Windows Designer generated code

        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Disposes of the resources
        /// </summary>
        /// <param name="disposing">true if disposing</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ParameterGrid
            // 
            this.CommandsVisibleIfAvailable = false;
            this.HelpVisible = false;
            this.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.ToolbarVisible = false;
            this.ResumeLayout(false);

        }

        #endregion

       
    }
}
