/*
 * Declares an internal serializable exception type that adds no members and only forwards the
 * standard constructors to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace MvvmPearls.Exceptions
{
  [Serializable]
  internal class BadCommandAttrException : Exception
  {
    /// <summary>
    /// Deserialization constructor, which a serialized exception needs in order to be rebuilt.
    /// </summary>
    public BadCommandAttrException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public BadCommandAttrException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    public BadCommandAttrException(string message)
      : base(message)
    {
    }

    public BadCommandAttrException()
    {

    }
  }
}
