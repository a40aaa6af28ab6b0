using System;

namespace SELLELIN.AppliancePluginLibrary.Exceptions
{
    /// <summary>
    /// Represents the exception that occurs when a file failed to be downloaded
    /// from an appliance.
    /// </summary>
    public class DownloadFailedException : AppliancePlatformException
    {
        /// <summary>
        /// Initializes a new instance of the DownloadFailedException class.
        /// </summary>
        public DownloadFailedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DownloadFailedException class with a
        /// specified error message.
        /// </summary>
        /// <param name="msg">A message that describes the error.</param>
        public DownloadFailedException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DownloadFailedException class 
        /// with a specified error message and a reference to the inner exception 
        /// that is the cause of this exception.
        /// </summary>
        /// <param name="msg">A message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current 
        /// exception.
        /// </param>
        public DownloadFailedException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
