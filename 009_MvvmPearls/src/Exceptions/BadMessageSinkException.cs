/*
 * Defines a serializable exception type that carries an optional message and inner exception and
 * adds no members of its own.
 */
using System;
using System.Runtime.Serialization;

namespace MvvmPearls.Exceptions
{
	[Serializable]
	class BadMessageSinkException : Exception
	{
        /// <summary>
        /// This constructor lets the serialization machinery rebuild the exception from stored
        /// data.
        /// </summary>
        public BadMessageSinkException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		public BadMessageSinkException(string message, Exception innerException) : base(message, innerException) { }
        public BadMessageSinkException(string message) : base(message) { }
		public BadMessageSinkException() { }
	}
}
