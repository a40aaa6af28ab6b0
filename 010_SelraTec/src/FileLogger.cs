/*
 * Formats log lines from configurable text patterns and appends them to one file. Enter, Exit,
 * Post and Write each build the complete line first, substituting shared tokens such as the
 * timestamp, thread id and level, then their own tokens. They then pass the line to TrySubmit,
 * which drops it unless every bit of its level is set in Level. Writes are serialized by a lock
 * and flushed line by line, and after Dispose every line is discarded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace SelraTec
{
    /// <summary>
    /// Logging Levels
    ///
    /// Description:
    ///   This is a Flag Enumeration representing the features of the Logging Library.
    ///   It defines the functionality that any extending library must implement.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Each level sets its own bit plus the bits of every more severe level. INFO 0xF therefore
        /// contains FATAL 0x1, ERROR 0x3 and WARN 0x7, and a logger at one level admits all more
        /// severe levels.
        /// </summary>
        NONE = 0x0,
        FATAL = 0x1,
        ERROR = 0x3,
        WARN = 0x7,
        INFO = 0xF,
        DEBUG = 0x1F
    };

    /// <summary>
    /// Logger Interface
    ///
    /// Description:
    ///   Defines the public functionality that a Logger must expose.
    /// </summary>
    public interface ILogger
    {
        LogLevel Level { get; set; }

        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }

        string Params(params object[] parameters);
        void Enter(LogLevel level, string parameters = null, string caller = null, string filepath = null);
        void Exit(LogLevel level, string parameters = null, string caller = null, string filepath = null);

        void Post(LogLevel level, Exception ex);
        void Write(LogLevel level, string message);

        /// <summary>
        /// FileLogger's version closes the writer, and it tolerates repeated calls.
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// FileLogger
    ///
    /// Description:
    ///   Implements the functionality that defines the Logging Library.
    /// </summary>
    class FileLogger : ILogger, IDisposable
    {
        /// <summary>
        /// Null after Dispose. Submit checks for null so late writes are ignored instead of
        /// failing.
        /// </summary>
        private TextWriter m_writer;
        /// <summary>
        /// Counter for %entry-id. It advances once per line built, including lines that TrySubmit
        /// later filters out.
        /// </summary>
        private ulong m_id;
        private object m_idLock = new object();
        /// <summary>
        /// Separate from m_idLock, so numbering a line never waits on a slow file write.
        /// </summary>
        private object m_writeLock = new object();

        public FileLogger(string logPath)
        {
            // FileMode.Append creates the file if it is missing and otherwise writes after the
            // existing content. The directory must already exist.
            FileStream logStream = new FileStream(logPath, FileMode.Append, FileAccess.Write);
            m_writer = new StreamWriter(logStream);

            // GenerateParameter drops the separator clause from each rendered parameter.
            ParameterPattern = "%param-type %param-value %separator , %";
            EnterFunctionPattern = "%timestamp: [%thread-id] %function-name( %parameters ) called [%file-path: %line-num]";
            ExitFunctionPattern = "%timestamp: [%thread-id] %function-name( %parameters ) completed [%file-path: %line-num]";
            ExceptionPattern = "%timestamp: [%log-level] %exception-dump";
            MessagePattern = "%timestamp: [%log-level] %message";
        }

        /// <summary>
        /// Implementations
        /// </summary>

        #region Logging Level

        public LogLevel Level { get; set; }

        /// <summary>
        /// Example with Level = INFO (0xF): 0xF &amp; 0x1F is 0xF, not 0x1F, so debug is off, while
        /// 0xF &amp; 0x7 is 0x7, so warn is on.
        /// </summary>
        public bool IsDebugEnabled { get { return (Level & LogLevel.DEBUG) == LogLevel.DEBUG; } }
        public bool IsInfoEnabled { get { return (Level & LogLevel.INFO) == LogLevel.INFO; } }
        public bool IsWarnEnabled { get { return (Level & LogLevel.WARN) == LogLevel.WARN; } }
        public bool IsErrorEnabled { get { return (Level & LogLevel.ERROR) == LogLevel.ERROR; } }

        #endregion

        #region Parameter Parsing

        public string ParameterPattern { get; set; }

        /// <summary>
        /// Each argument is rendered through ParameterPattern, and the results are joined with the
        /// text found between "%separator " and the next "%". A null argument is rendered as
        /// "null" for type and value, and no arguments gives an empty string.
        /// </summary>
        public string Params(params object[] parameters)
        {
            var annotatedParameters = parameters.Select(param => new { param = param, paramType = param == null ? "null" : param.GetType().Name });
            var formattedParameters = annotatedParameters.Select(e => GenerateParameter(e.paramType, e.param == null ? "null" : e.param.ToString()));

            // With the default pattern this captures ", ". Params(5, null) then yields "Int32 5 ,
            // null null ", because each rendered parameter keeps the trailing space that remains
            // where the separator clause was removed.
            Regex rx = new Regex(@"%separator (?<separator>.*?)%");
            MatchCollection matches = rx.Matches(ParameterPattern);

            string separator = "";
            if (matches.Count > 0)
                separator = matches[0].Groups["separator"].Value;

            return string.Join(separator, formattedParameters);
        }

        private string GenerateParameter(string type, string value)
        {
            // With the default pattern the template becomes "%param-type %param-value ". A value 5
            // of type Int32 becomes "Int32 5 ".
            string param = Regex.Replace(ParameterPattern, "%separator .*?%", "");
            param = param.Replace("%param-type", type);
            return param.Replace("%param-value", value);
        }

        #endregion

        #region Common Patterns

        private string ReplaceCommonPatterns(string pattern, LogLevel level)
        {
            string output = pattern;

            // The lock keeps the id read and the increment together, so concurrent callers never
            // get the same %entry-id.
            lock (m_idLock)
            {
                output = output.Replace("%entry-id", m_id.ToString());
                m_id++;
            }

            var time = DateTime.Now;
            // %timestamp must be replaced before %time. Otherwise "%timestamp" would become the
            // short time followed by "stamp".
            output = output.Replace("%timestamp", time.ToString());
            output = output.Replace("%date", time.ToShortDateString());
            output = output.Replace("%time", time.ToShortTimeString());
            output = output.Replace("%thread-id", Thread.CurrentThread.ManagedThreadId.ToString());
            // An unnamed thread has a null Name. String.Replace with null removes the token.
            output = output.Replace("%thread-name", Thread.CurrentThread.Name);
            output = output.Replace("%log-level", level.ToString());

            return output;
        }

        #endregion

        #region Enter Function

        public string EnterFunctionPattern { get; set; }

        public void Enter(LogLevel level, string parameters = null, string caller = null, string filepath = null)
        {
            // The message is fully built and numbered before the level filter runs, so filtered
            // calls still cost formatting and still consume an id.
            TrySubmit(level, BuildFunctionMessage(level, EnterFunctionPattern, parameters, caller, filepath));
        }

        #endregion

        #region Exit Function

        public string ExitFunctionPattern { get; set; }

        public void Exit(LogLevel level, string parameters = null, string caller = null, string filepath = null)
        {
            TrySubmit(level, BuildFunctionMessage(level, ExitFunctionPattern, parameters, caller, filepath));
        }

        private string BuildFunctionMessage(LogLevel level, string pattern, string parameters, string caller, string filepath)
        {
            string output = ReplaceCommonPatterns(pattern, level);
            // A null caller, file path or parameters string removes that token instead of failing.
            output = output.Replace("%function-name", caller);
            output = output.Replace("%file-path", filepath);
            return output.Replace("%parameters", parameters);
        }

        #endregion
        #region Exceptions

        public string ExceptionPattern { get; set; }

        public void Post(LogLevel level, Exception ex)
        {
            TrySubmit(level, BuildException(level, ex));
        }

        private string BuildException(LogLevel level, Exception ex)
        {
            string output = ReplaceCommonPatterns(ExceptionPattern, level);
            output = output.Replace("%exception-type", ex.GetType().Name);
            output = output.Replace("%exception-msg", ex.Message);
            output = output.Replace("%exception-dump", ex.ToString());
            // StackTrace is null for an exception that was never thrown, and then the token is
            // simply removed.
            return output.Replace("%exception-st", ex.StackTrace);
        }
        #endregion

        #region Messages

        public string MessagePattern { get; set; }

        public void Write(LogLevel level, string message)
        {
            TrySubmit(level, BuildMessage(level, message));
        }

        private string BuildMessage(LogLevel level, string logMsg)
        {
            string output = ReplaceCommonPatterns(MessagePattern, level);
            return output.Replace("%message", logMsg);
        }

        #endregion

        #region Submissions

        private void TrySubmit(LogLevel level, string message)
        {
            // A line passes only if all its level bits are in Level. At Level = INFO, a WARN line
            // (0x7) passes and a DEBUG line (0x1F) is dropped. A NONE line (0) passes at any
            // Level.
            if ((Level & level) == level) Submit(message);
        }

        private void Submit(string message)
        {
            lock (m_writeLock)
            {
                if (m_writer != null)
                {
                    m_writer.WriteLine(message);
                    // Flushing after every line keeps the file complete even if the process is
                    // then killed abruptly.
                    m_writer.Flush();
                }
            }
        }

        #endregion


        #region Convenience Functions

        /// <summary>
        /// Sets m_writer to null so a second call does nothing and later Submit calls are skipped.
        /// </summary>
        public void Dispose()
        {
            if (m_writer != null)
            {
                m_writer.Close();
                m_writer = null;
            }
        }

        #endregion
    }
}
