using System;
using System.Linq;

namespace SELLELIN.AppliancePluginLibrary.Logging {
    /// <summary>
    /// Level-specific convenience methods for ILogger
    /// </summary>
    public static class LoggerExtensions {
        /// <summary>
        /// Trace Enter method of X
        /// 
        /// Valid for Debug level only. If not Debug, will not write log.
        /// </summary>
        /// <param name="parameters">Parameters passed to X</param>
        public static void Enter(this ILogger logger, string parameters = null, string caller = null, string filepath = null) {
            // Always logs at DEBUG; the overload with a level decides whether the entry is
            // written.
            logger.Enter(LogLevel.DEBUG, parameters, caller, filepath);
        }

        /// <summary>
        /// Trace Exit method of X
        /// 
        /// Valid for Debug level only. If not Debug, will not write log.
        /// </summary>
        /// <param name="parameters">Parameters returned from X</param>
        public static void Exit(this ILogger logger, string parameters = null, string caller = null, string filepath = null) {
            // The counterpart to Enter, also logged at DEBUG.
            logger.Exit(LogLevel.DEBUG, parameters, caller, filepath);
        }

        /// <summary>
        /// Write Debug (debugging) log message that represents an exception.
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void Debug(this ILogger logger, Exception ex) {
            // The exception overloads call Post, while the string overloads call Write, so the two
            // kinds of entry follow separate paths.
            logger.Post(LogLevel.DEBUG, ex);
        }

        /// <summary>
        /// Write Information (informational) log message that represents an exception.
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void Info(this ILogger logger, Exception ex) {
            logger.Post(LogLevel.INFO, ex);
        }

        /// <summary>
        /// Write Warning (warning) log message that represents an exception.
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void Warn(this ILogger logger, Exception ex) {
            logger.Post(LogLevel.WARN, ex);
        }

        /// <summary>
        /// Write Error (error) log message that represents an exception.
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void Error(this ILogger logger, Exception ex) {
            logger.Post(LogLevel.ERROR, ex);
        }

        /// <summary>
        /// Write Fatal (error) log message that represents an exception.
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void Fatal(this ILogger logger, Exception ex) {
            // Level names match the strings tested in AdminNeedsAttentionEvent, such as "FATAL".
            logger.Post(LogLevel.FATAL, ex);
        }

        /// <summary>
        /// Write Debug (debugging) log message.
        /// </summary>
        /// <param name="message">Message</param>
        public static void Debug(this ILogger logger, string message) {
            // Convenience wrappers that supply only the level and pass the message through
            // unchanged.
            logger.Write(LogLevel.DEBUG, message);
        }

        /// <summary>
        /// Write Information (informational) log message.
        /// </summary>
        /// <param name="message">Message</param>
        public static void Info(this ILogger logger, string message) {
            logger.Write(LogLevel.INFO, message);
        }

        /// <summary>
        /// Write Warning (warning) log message.
        /// </summary>
        /// <param name="message">Message</param>
        public static void Warn(this ILogger logger, string message) {
            logger.Write(LogLevel.WARN, message);
        }

        /// <summary>
        /// Write Error (error) log message.
        /// </summary>
        /// <param name="message">Message</param>
        public static void Error(this ILogger logger, string message) {
            logger.Write(LogLevel.ERROR, message);
        }

        /// <summary>
        /// Write Fatal (error) log message.
        /// </summary>
        /// <param name="message">Message</param>
        public static void Fatal(this ILogger logger, string message) {
            logger.Write(LogLevel.FATAL, message);
        }
    }
}
