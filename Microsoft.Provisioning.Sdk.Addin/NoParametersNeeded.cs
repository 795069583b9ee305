using System.ComponentModel;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Class used by the parameter grid to indicate that no parameters in a schema, so no other
    /// information is needed.
    /// </summary>
    public class NoParametersNeeded
    {
        private string noParametersNeeded = string.Empty;

        public NoParametersNeeded()
        {
        }

        /// <summary>
        /// ReadOnly keeps the grid from editing this value; the DisplayName label is the message
        /// shown to the user.
        /// </summary>
        [DisplayName("No Parameters Needed")]
        [ReadOnly(true)]
        public string NotNeeded
        {
            get { return noParametersNeeded; }
            set { noParametersNeeded = value; }
        }

    }
}
