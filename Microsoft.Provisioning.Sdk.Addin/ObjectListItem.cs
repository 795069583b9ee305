using System.Windows.Forms;
using System.Reflection;


namespace Microsoft.Provisioning.Sdk.Addin
{
	/// <summary>
	/// A list Item specific for the objects contained in the TreeOfObjectsView object
	/// </summary>
	public class ObjectListItem : ListViewItem
	{
		#region Fields - private
		
		/// <summary>
		/// Object this item stands for; SetProperties reads the Name column from this field.
		/// </summary>
		private object value;

        #endregion
		
		#region Constructors
		/// <summary>
		/// Creates a new ObjectListItem from a specific object
		/// </summary>
        /// <param name="value">The value to assign to the Value property</param>
		public ObjectListItem( object value)
		{
			this.value = value;
		}

        /// <summary>
        /// Creates a new ObjectListItem from a specific object
        /// </summary>
        /// <param name="value">The value to assign to the Value property</param>
        /// <param name="imageIndex">The index of the image to display</param>
		public ObjectListItem(object value, int imageIndex)
		{
			this.value = value;
			this.ImageIndex = imageIndex;
		}

        /// <summary>
        /// Creates a new ObjectListItem from a specific object
        /// </summary>
        /// <param name="value">The value to assign to the Value property</param>
        /// <param name="imageIndex">The index of the image to display</param>
        /// <param name="index">The index of the item in the list</param>
		public ObjectListItem(object value, int imageIndex, int index)
		{
			this.value = value;
			this.ImageIndex = imageIndex;
		}


        /// <summary>
        /// Creates a new ObjectListItem from a specific object
        /// </summary>
        /// <param name="referringObject">The object that will be the value of the item</param>
        /// <returns>The newly created Item</returns>
		public static ObjectListItem CreateTItem(object referringObject)
		{
			// The item is built with the object before SetProperties runs, because SetProperties
			// reads the stored value; that value must not be null.
			ObjectListItem item = new ObjectListItem(referringObject);
			item.SetProperties(referringObject);
			return item;
		}

        /// <summary>
        /// Creates a new ObjectListItem from a specific object
        /// </summary>
        /// <param name="referringObject">The object that will be the value of the item</param>
        /// <param name="i">The index of the item in the list</param>
        /// <returns>The newly created Item</returns>		
        public static ObjectListItem CreateTItem(object referringObject, int i)
		{
			ObjectListItem item = new ObjectListItem(referringObject, 0, i);
			// The first column shows the list index, and SetProperties then appends the name as
			// the next sub-item. For example, i = 3 gives "3" followed by the object's Name.
			item.Text = i.ToString();
			item.SetProperties(referringObject);
			return item;
		}

		#endregion

		#region Properties

        /// <summary>
        /// Contains the object that is the main value of the ListViewItem
        /// </summary>
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        #endregion
		
		#region Public methods
        /// <summary>
        /// Sets the property specific portion of the object in the subItems
        /// </summary>
        /// <remarks>
        /// <Note type="inheritinfo">While deriving the class developers should override this method as the properties of the different
        /// classes are different</Note>
        /// </remarks>
        /// <param name="referringObject">The object containing the properties</param>
		public virtual void SetProperties(object referringObject)
		{
            // Looks up a public instance property called Name on the runtime type of the stored
            // value.
            PropertyInfo pi = value.GetType().GetProperty("Name");

            if (pi != null)
            {
                // Convert.ToString turns a null Name into an empty string, so a column is added
                // either way.
                SubItems.Add(System.Convert.ToString(pi.GetValue(value, null)));
            }
            else
            {
                // Without a Name property the short type name is shown, e.g. "String" rather than
                // "System.String".
                SubItems.Add(value.GetType().Name);
            }
            
		}


        #endregion

    }
}
