/*
 * Shorthand wrappers over ILogger that fix the level. Enter and Exit always log at DEBUG. Debug,
 * Info, Warn, Error and Fatal forward either an exception to Post or a string to Write at the
 * matching level. Because FileLogger requires every bit of a level to be set in Level, a logger at
 * INFO drops all DEBUG calls, including every Enter and Exit.
 */
using System;
using System.Diagnostics;

namespace SelraTec
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// The caller and file path are passed through as given; nothing here fills them in, so
        /// they stay null unless the caller supplies them.
        /// </summary>
        public static void Enter(this ILogger logger, string parameters = null, string caller = null, string filepath = null)
        {
            logger.Enter(LogLevel.DEBUG, parameters: parameters, caller: caller, filepath: filepath);
        }

        public static void Exit(this ILogger logger, string parameters = null, string caller = null, string filepath = null)
        {
            logger.Exit(LogLevel.DEBUG, parameters: parameters, caller: caller, filepath: filepath);
        }

        public static void Debug(this ILogger logger, Exception ex)
        {
            logger.Post(LogLevel.DEBUG, ex);
        }

        public static void Info(this ILogger logger, Exception ex)
        {
            logger.Post(LogLevel.INFO, ex);
        }

        public static void Warn(this ILogger logger, Exception ex)
        {
            logger.Post(LogLevel.WARN, ex);
        }

        public static void Error(this ILogger logger, Exception ex)
        {
            logger.Post(LogLevel.ERROR, ex);
        }

        public static void Fatal(this ILogger logger, Exception ex)
        {
            logger.Post(LogLevel.FATAL, ex);
        }

        public static void Debug(this ILogger logger, string message)
        {
            logger.Write(LogLevel.DEBUG, message);
        }

        public static void Info(this ILogger logger, string message)
        {
            logger.Write(LogLevel.INFO, message);
        }

        public static void Warn(this ILogger logger, string message)
        {
            logger.Write(LogLevel.WARN, message);
        }

        public static void Error(this ILogger logger, string message)
        {
            logger.Write(LogLevel.ERROR, message);
        }

        public static void Fatal(this ILogger logger, string message)
        {
            logger.Write(LogLevel.FATAL, message);
        }
    }
}
