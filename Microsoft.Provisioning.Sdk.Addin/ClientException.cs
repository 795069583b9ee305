/*
 * Exception type derived from ApplicationException that adds nothing beyond the base class's
 * message, inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.Provisioning.Sdk.Addin
{
	[Serializable]
	public class ClientException : ApplicationException
	{
		public ClientException()
		{
		}

		public ClientException(string message) : base(message)
		{
		}	

		public ClientException(string message, System.Exception innerException) : base(message, innerException)
		{
		}	

		/// <summary>
		/// Lets the runtime rebuild the exception during deserialization.
		/// </summary>
		protected ClientException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}	
	}
}
