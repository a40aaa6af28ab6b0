/*
 * Gives MvvmPearls exceptions the usual four constructors, each handing its arguments to Exception
 * unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace MvvmPearls.Exceptions
{
	/// <summary>
	/// The base of the exceptions MvvmPearls throws.
	/// </summary>
	[Serializable]
	public class PearlException : Exception
	{
		public PearlException()
		{
		}

		public PearlException(string message)
			: base(message)
		{
		}

		public PearlException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Serialization constructor, which lets a serialized exception be rebuilt from its
		/// SerializationInfo.
		/// </summary>
		protected PearlException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
