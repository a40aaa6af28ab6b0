/*
 * Defines serialization errors under AppliancePlatformException. NoSuchRecordException derives
 * from SerializerException, so a handler for SerializerException also catches a missing record.
 * Each class offers the three usual exception constructors.
 */
namespace SELLELIN.AppliancePluginLibrary.Exceptions {
  using System;

  public class SerializerException : AppliancePlatformException {
    public SerializerException() : base() { }
    public SerializerException(String msg) : base(msg) { }
    public SerializerException(String msg, Exception inner) : base(msg, inner) { }
  }

  public class NoSuchRecordException : SerializerException {
    public NoSuchRecordException() : base() { }
    public NoSuchRecordException(String msg) : base(msg) { }
    public NoSuchRecordException(String msg, Exception inner) : base(msg, inner) { }
  }
}
