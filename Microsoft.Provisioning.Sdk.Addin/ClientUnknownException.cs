/*
 * Second exception type derived from ApplicationException, with the same message, inner-exception
 * and serialization constructors and no extra state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.Provisioning.Sdk.Addin
{
	[Serializable]
	public class ClientUnknownException : ApplicationException
	{
		public ClientUnknownException()
		{
		}

		public ClientUnknownException(string message) : base(message)
		{
		}	

		public ClientUnknownException(string message, System.Exception innerException) : base(message, innerException)
		{
		}	

		protected ClientUnknownException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}	
	}
}
