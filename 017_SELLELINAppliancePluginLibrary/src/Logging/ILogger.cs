using System;

namespace SELLELIN.AppliancePluginLibrary.Logging
{

    /// <summary>
    /// Logging Levels that map the log4net levels to RTL's control
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// The values are bit masks, each level including all the more severe levels: WARN = 7 =
        /// FATAL (1) | ERROR bit (2) | WARN bit (4).
        /// </summary>
        NONE = 0,
        /// <summary>
        /// A level is enabled when its bits are all contained in the current Level; for example,
        /// with Level = INFO (15), DEBUG (31) has the 16 bit that 15 lacks, so it is off.
        /// </summary>
        FATAL = 1,
        //ERROR includes FATAL
        ERROR = 3,
        //WARN includes ERROR and FATAL
        WARN = 7,
        //INFO includes WARN, ERROR and FATAL
        INFO = 15,
        //DEBUG includes INFO, WARN, ERROR and FATAL
        DEBUG = 31
    }

    /// <summary>
    /// Provides a common interface that the logger implementation must conform to in the case where the 
    /// logger service is changed or allow customization of log behavior for plugins as needed.
    /// </summary>
    public interface ILogger
    {

        /// <summary>
        /// Get or set the logging level of the logger
        /// </summary>
        LogLevel Level { get; set; }
        
        /// <summary>
        /// Determine if the logger will log debug messages
        /// </summary>
        bool IsDebugEnabled { get; }

        /// <summary>
        /// Determine if the logger will log informational messages
        /// </summary>
        bool IsInfoEnabled { get; }

        /// <summary>
        /// Determine if the logger will log warnings
        /// </summary>
        bool IsWarnEnabled { get; }

        /// <summary>
        /// Determine if the logger will log errors
        /// </summary>
        bool IsErrorEnabled { get; }

        /// <summary>
        /// From the list of parameters, form a message that can be included as a trimmed string for logging
        /// </summary>
        /// <param name="parameters">Array of all objects to be formatted</param>
        /// <returns>CSV string containing all parameters toString()ed or "()" if no parameters</returns>
        string Params(params object[] parameters);

        //Likely not the best name, but provides an alternate usage for the Enter/Exit API to improve brevity
        //If the logging component is changed from Log4Net, this definition may need to change as well

        /// <summary>
        /// Mark the entry to a particular method for logging purposes
        /// </summary>
        /// <param name="parameters">Parameters of the entering method</param>
        /// <param name="caller">Auto-populated with the method name entering</param>
        /// <param name="filepath">Auto-populated with the path of the file the method is in</param>
        void Enter(LogLevel level, string parameters = null, string caller = null, string filepath = null);

        /// <summary>
        /// Same as Enter, but used for exiting and can contain return value info or whether an error occurred
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="caller"></param>
        /// <param name="filepath"></param>
        void Exit(LogLevel level, string parameters = null, string caller = null, string filepath = null);

        /// <summary>
        /// Log an exception that has occurred
        /// </summary>
        /// <param name="level">The logging level of the exception:  Fatal, Error, and Warning</param>
        /// <param name="ex">The exception that was encountered</param>
        void Post(LogLevel level, Exception ex);

        /// <summary>
        /// Directly log a string as a message of any level.
        /// Level must be among LOG_FATAL, LOG_ERROR, LOG_WARN, and LOG_INFO
        /// </summary>
        /// <param name="level">the logging level of the message</param>
        /// <param name="message">the message to log</param>
        void Write(LogLevel level, string message);

        #region Disposable Implementation

        //Note: that there is no overridability here, since it must be assumed
        //      that if the user is using the IDisposable interface, they must
        //      be dealing with the abstract ILogger instance.

        /// <summary>
        /// Same implementation as IDisposable, allows the user to explicitly
        /// dispose of the underlying logger
        /// </summary>
        void Dispose();

        #endregion Disposable Implementation
    }

}
