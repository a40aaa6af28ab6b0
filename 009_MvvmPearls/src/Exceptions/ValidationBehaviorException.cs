/*
 * Defines a serializable exception for validation behaviours, derived from PearlException; every
 * constructor hands its arguments straight to the base.
 */
using System;
using System.Runtime.Serialization;

namespace MvvmPearls.Exceptions
{
	[Serializable]
	class ValidationBehaviorException : PearlException
	{
		/// <summary>
		/// Used by serialization to rebuild an instance from stored data.
		/// </summary>
		public ValidationBehaviorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}

        public ValidationBehaviorException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ValidationBehaviorException(string message)
			: base(message)
		{
		}

		public ValidationBehaviorException()
		{
		}
	}
}
