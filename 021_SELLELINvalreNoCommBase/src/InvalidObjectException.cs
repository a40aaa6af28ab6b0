using System;
using System.Runtime.Serialization;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This exception is used to report illegal configuration states at save and validation time
    /// </summary>
    public class InvalidObjectException : ConfigException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InvalidObjectException()
            : base()
        {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message associated with the exception</param>
        public InvalidObjectException(string message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message associated with the exception</param>
        /// <param name="ex">Exception with lower level information</param>
        public InvalidObjectException(string message, Exception ex)
            : base(message, ex)
        {
        }
        
        /// <summary>
        /// Constructor used for de-serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected InvalidObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
