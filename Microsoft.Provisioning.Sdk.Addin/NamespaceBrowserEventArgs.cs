using System;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// The event arguments object for the NamespaceExplorer NamespaceSelected event: the selected procedure or namespace
    /// </summary>
    public class NamespaceBrowserEventArgs : EventArgs
    {
        /// <summary>
        /// At most one of the two fields is ever set. The parameterless constructor leaves both
        /// null, which is the case for the root node.
        /// </summary>
        private MpfProcedure mpfProcedure;
        private MpfNamespace mpfNamespace;

        /// <summary>
        /// constructor for if neither a procedure nor a namespace is selected.
        /// </summary>
        public NamespaceBrowserEventArgs()
        {
        }

        /// <summary>
        /// constructor for if a procedure is selected.
        /// </summary>
        /// <param name="mpfProcedure">The procedure.</param>
        public NamespaceBrowserEventArgs(MpfProcedure mpfProcedure)
        {
            this.mpfProcedure = mpfProcedure;
        }

        /// <summary>
        /// constructor for if a namespace is selected.
        /// </summary>
        /// <param name="mpfNamespace">The namespace.</param>
        public NamespaceBrowserEventArgs(MpfNamespace mpfNamespace)
        {
            this.mpfNamespace = mpfNamespace;
        }

        /// <summary>
        /// Gets the selected procedure.
        /// </summary>
        public MpfProcedure MpfProcedure
        {
            // Null when a namespace or nothing was selected, so handlers must check both
            // properties.
            get { return mpfProcedure; }
        }

        /// <summary>
        /// Gets the selected namespace.
        /// </summary>
        public MpfNamespace MpfNamespace
        {
            // Null when a procedure or nothing was selected.
            get { return mpfNamespace; }
        }
    }
}
