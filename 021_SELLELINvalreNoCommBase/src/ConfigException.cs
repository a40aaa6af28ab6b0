using System;
using System.Runtime.Serialization;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Configuration Exception class.  Thrown when errors are encountered
    /// while loading or resolving a configuration.
    /// </summary>
    [Serializable]
    public class ConfigException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigException() { }

        /// <summary>
        /// Constructor which takes an error messge
        /// </summary>
        public ConfigException(string msg) : base(msg) { }

        /// <summary>
        /// Constructor which takes an error messge and another Exception
        /// </summary>
        public ConfigException(string message, Exception ex) : base(message, ex) { }

        /// <summary>
        /// Constructor required by serialization
        /// </summary>
        public ConfigException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
