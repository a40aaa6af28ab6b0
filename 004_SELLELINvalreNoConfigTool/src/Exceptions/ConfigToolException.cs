/*
 * Base exception for the configuration tool. It offers the usual message, inner-exception and
 * protected serialization constructors, so derived types such as LayoutException can be caught
 * together.
 */
using System;

namespace SELLELIN.valreNo.ConfigTool.Exceptions
{
    [Serializable]
    public class ConfigToolException : Exception
    {
        public ConfigToolException() : base() { }
        public ConfigToolException(string message) : base(message) { }
        public ConfigToolException(string message, Exception ex) : base(message, ex) { }
        protected ConfigToolException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
