/*
 * Serializable exception type with no members of its own; its four constructors only pass the
 * message, the inner exception or the serialization data on to System.Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ELRETRA.EntLibIntegration.Service.Interface
{
	[Serializable]
	public class MessengerException : System.Exception
	{
		public MessengerException() { }
		public MessengerException(string message) : base(message) { }
		public MessengerException(string message, System.Exception inner) : base(message, inner) { }
		protected MessengerException(
		 System.Runtime.Serialization.SerializationInfo info,
		 System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }
    }
}
