using System;
using System.ComponentModel;


namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// A class that instances are contained in the TreeOfObjectsView object
    /// </summary>
    public class ObjectItem
    {
        #region Fields - private

        /// <summary>
        /// Name is the key ObjectCollection indexes by, so set it before the item is added to one.
        /// </summary>
        private string itemName;
        private object itemObject;

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new ObjectItem instance
        /// </summary>
        public ObjectItem()
        { 
        }

        /// <summary>
        /// Creates a new ObjectItem instance with a specific name and object value
        /// </summary>
        /// <param name="name">The value of the Name property</param>
        /// <param name="item">THe object to assign to the Object property</param>
        public ObjectItem(string name, object item)
        {
            // Neither argument is checked, so a null name gives an item that ObjectCollection
            // cannot find by key.
            itemName = name;
            itemObject = item;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Contains the name of the object
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Identity property</b></para>
        /// </remarks>
        [Browsable(false)]
        public string Name
        {
            get { return itemName; }
            set { itemName = value; }
        }

        /// <summary>
        /// Contains the object reference
        /// </summary>
        public object Object
        {
            get { return itemObject; }
            set { itemObject = value; }
        }
        #endregion

        #region Overridden

        /// <summary>
        /// Returns a string representation of the object
        /// </summary>
        /// <returns>A string representation of the object (the Name in this instance)</returns>
        public override String ToString()
        {
            // Lists and trees show this text, so a null Name shows as a blank entry.
            return itemName;
        }

        #endregion

    }
}
