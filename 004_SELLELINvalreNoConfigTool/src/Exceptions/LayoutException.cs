/*
 * Layout-specific ConfigToolException that adds no members. Its message and optional inner
 * exception go straight to the base, so any catch for ConfigToolException also catches it.
 */
using System;

namespace SELLELIN.valreNo.ConfigTool.Exceptions
{
    [Serializable]
    public class LayoutException : ConfigToolException
    {
        public LayoutException() : base() { }
        public LayoutException(string message) : base(message) { }
        public LayoutException(string message, Exception ex) : base(message, ex) { }
        protected LayoutException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
