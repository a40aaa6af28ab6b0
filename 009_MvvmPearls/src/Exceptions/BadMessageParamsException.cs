/*
 * Declares an internal serializable exception type that adds no members and only forwards the
 * standard constructors to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace MvvmPearls.Exceptions
{
  [Serializable]
  internal class BadMessageParamsException : Exception
  {
    /// <summary>
    /// Deserialization constructor, which a serialized exception needs in order to be rebuilt.
    /// </summary>
    public BadMessageParamsException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public BadMessageParamsException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    public BadMessageParamsException(string message)
      : base(message)
    {
    }

    public BadMessageParamsException()
    {

    }
  }
}
