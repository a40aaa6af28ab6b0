/*
 * Defines the edit model's exceptions: connection failures carry the host they concern, while the
 * mapping, safe-file and invalid-object errors carry only a message. ConnectionException holds the
 * host, and its five subclasses (device load, login, ping, socket, version mismatch) add no state
 * of their own. Each subclass forwards its three constructors to the matching base constructor, so
 * a handler can catch ConnectionException and read Host whichever step failed.
 */
using System;

namespace SELLELIN.valreNo.EditModel.Exceptions
{
    /// <summary>
    /// Base for failures tied to one remote host; every constructor takes the host as its first
    /// argument and stores it in Host.
    /// </summary>
    public class ConnectionException : EditModelException
    {
        public ConnectionException(String host)
        {
            Host = host;
        }

        public ConnectionException(String host, String msg) : base(msg)
        {
            Host = host;
        }

        public ConnectionException(String host, string message, Exception ex) : base(message, ex)
        {
            Host = host;
        }

        /// <summary>
        /// Only the constructors set this, so it keeps the value given when the exception was
        /// thrown; a null host is stored as it is.
        /// </summary>
        public String Host { get; private set; }
    }

    /// <summary>
    /// Like its sibling subclasses, it only passes the host, message and inner exception through to
    /// ConnectionException.
    /// </summary>
    public class DeviceLoadException : ConnectionException
    {
        public DeviceLoadException(String host) : base(host)
        {

        }
        public DeviceLoadException(String host, String msg) : base(host, msg)
        {

        }
        public DeviceLoadException(String host, string message, Exception ex) : base(host, message, ex)
        {

        }
    }

    /// <summary>
    /// Derives from ConfigException rather than ConnectionException, so it carries no host.
    /// </summary>
    public class InvalidObjectException : ConfigException
    {
        public InvalidObjectException()
        {
        }

        public InvalidObjectException(string message)
            : base(message)
        {
        }

        public InvalidObjectException(string message, Exception ex)
            : base(message, ex)
        {
        }

        /// <summary>
        /// Used when the exception is deserialized; all the work is left to the base class.
        /// </summary>
        protected InvalidObjectException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class LoginFailureException : ConnectionException
    {
        public LoginFailureException(String host) : base(host)
        {

        }
        public LoginFailureException(String host, String msg) : base(host, msg)
        {

        }
        public LoginFailureException(String host, string message, Exception ex) : base(host, message, ex)
        {

        }
    }

    /// <summary>
    /// Marked serializable and given the protected serialization constructor; callers can create it
    /// only from a message.
    /// </summary>
    [Serializable]
    public class MappingException : Exception
    {
        public MappingException(String msg) : base(msg)
        {
        }

        protected MappingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class PFSafeFileException : Exception
    {
        /// <summary>
        /// Holds the text given to the constructor, which callers read back through Msg.
        /// </summary>
        private String msg;
        public String Msg {
            get { return this.msg; }
        }

        public PFSafeFileException(String msg)
        {
            this.msg = msg;
        }

		protected PFSafeFileException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

    public class PingFailureException : ConnectionException
    {
        public PingFailureException(String host) : base(host)
        {

        }
        public PingFailureException(String host, String msg) : base(host, msg)
        {

        }
        public PingFailureException(String host, string message, Exception ex) : base(host, message, ex)
        {

        }
    }

    public class SocketFailureException : ConnectionException
    {
        public SocketFailureException(String host) : base(host)
        {

        }
        public SocketFailureException(String host, String msg) : base(host, msg)
        {

        }
        public SocketFailureException(String host, string message, Exception ex) : base(host, message, ex)
        {

        }
    }

    public class VersionMismatchException : ConnectionException
    {
        public VersionMismatchException(String host) : base(host)
        {

        }
        public VersionMismatchException(String host, String msg) : base(host, msg)
        {

        }
        public VersionMismatchException(String host, string message, Exception ex) : base(host, message, ex)
        {

        }
    }
}
