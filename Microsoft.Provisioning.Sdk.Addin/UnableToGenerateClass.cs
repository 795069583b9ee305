/*
 * Placeholder the parameter grid selects when class generation returns null; it shows one
 * read-only, empty property.
 */
using System.ComponentModel;

namespace Microsoft.Provisioning.Sdk.Addin
{
   public class UnableToGenerateClass
    {
        public UnableToGenerateClass()
        {
        }

        /// <summary>
        /// Display only element
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("Unable to generate request class")]
        public string UnableToGenerate
        {
            get { return string.Empty; }
        }
    }
}
