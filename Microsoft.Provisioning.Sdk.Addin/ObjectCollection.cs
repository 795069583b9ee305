using System.Collections.ObjectModel;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Represents a strongly typed collection of ObjectItem objects keyed by Name
    /// </summary>
    public class ObjectCollection : KeyedCollection<string,ObjectItem>
    {
        protected override string GetKeyForItem(ObjectItem item)
        {
            // Duplicate names throw on Add, and renaming an added item leaves its lookup key
            // stale.
            return item.Name;
        }

    }
}
