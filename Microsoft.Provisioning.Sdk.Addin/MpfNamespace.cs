using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Holds a namespace registered with the provisioning site, and its procedures
    /// </summary>
    public class MpfNamespace : CustomTypeDescriptor
    {
        /// <summary>
        /// Holds one namespace. The ReadOnly, Category, DisplayName and Description attributes
        /// control how these properties appear in a property grid.
        /// </summary>
        private int namespaceId;
        private string namespaceName;
        private string version;
        private string providerSource;
        private string description;
        /// <summary>
        /// Starts empty, so Procedures is never null unless null is assigned through the setter.
        /// </summary>
        private List<MpfProcedure> procedures = new List<MpfProcedure>();

        /// <summary>
        /// Values are stored as given, with no checks. A null or empty providerSource marks the
        /// namespace as not provider based.
        /// </summary>
        public MpfNamespace(int namespaceId, string namespaceName, string version, string providerSource, string description)
        {
            this.namespaceId = namespaceId;
            this.namespaceName = namespaceName;
            this.version = version;
            this.providerSource = providerSource;
            this.description = description;
        }

        /// <summary>
        /// The namespaceId of this namespace in the Configuration Database
        /// </summary>
        [ReadOnly(true)]
        [Description("The identifier of the namespace in the Configuration Database")]
        [Category("Advanced")]
        [DisplayName("Namespace Id")]
        public int NamespaceID
        {
            get { return namespaceId; }
        }

        /// <summary>
        /// Name of the namespace as it is registered in the Configuration Database
        /// </summary>
        [ReadOnly(true)]
        [Description("Name of the namespace as it is registered in the Configuration Database")]
        [Category("General")]
        [DisplayName("Namespace Name")]
        public string NamespaceName
        {
            get { return namespaceName; }
        }

        /// <summary>
        /// The version of the namespace
        /// </summary>
        [ReadOnly(true)]
        [Description("The version of the namespace")]
        [Category("General")]
        [DisplayName("Version")]
        public string Version
        {
            get { return version; }
        }

        /// <summary>
        /// The provider that implements the procedures of the namespace
        /// </summary>
        [ReadOnly(true)]
        [Description("The provider that implements the procedures of the namespace")]
        [Category("Provider")]
        [DisplayName("Provider Source")]
        public string ProviderSource
        {
            get { return providerSource; }
        }

        /// <summary>
        /// Returns true if the namespace is implemented by a provider
        /// </summary>
        [ReadOnly(true)]
        [Description("Indicates that the namespace is implemented by a provider")]
        [Category("Provider")]
        [DisplayName("Is Provider Namespace")]
        public bool IsProviderNamespace
        {
            // Null and empty are both treated as having no provider.
            get { return !String.IsNullOrEmpty(providerSource); }
        }

        /// <summary>
        /// The description of the namespace
        /// </summary>
        [ReadOnly(true)]
        [Description("The description for the namespace")]
        [Category("General")]
        [DisplayName("Description")]
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// The procedures of the namespace
        /// </summary>
        [Browsable(false)]
        public List<MpfProcedure> Procedures
        {
            get { return procedures; }
            // The list passed in is kept by reference, so later changes the caller makes to it
            // show up here.
            set { procedures = value; }
        }

        /// <summary>
        /// Hidden from the grid. It reports the namespace name as the component name.
        /// </summary>
        [Browsable(false)]
        protected override string ComponentName
        {
            get { return namespaceName; }
        }
    }
}
