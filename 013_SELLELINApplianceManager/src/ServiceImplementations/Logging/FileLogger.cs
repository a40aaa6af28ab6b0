using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SELLELIN.AppliancePluginLibrary.Logging;

namespace SELLELIN.ApplianceManager.ServiceImplementations.Logging
{
    /// <summary>
    /// Defines a logging utility that logs to a text file.
    /// </summary>
    internal class FileLogger : ILogger, IDisposable
    {
        #region Private Fields
        private TextWriter  m_writer;
        private ulong       m_id;
        private object      m_idLock = new object();
        private object      m_writeLock = new object();
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logPath">Path to write logs to.</param>
        public FileLogger(string logPath)
        {
            // Append mode keeps earlier logs, and the file stays open until Dispose.
            var fs = new FileStream(logPath, FileMode.Append, FileAccess.Write);
            m_writer = new StreamWriter(fs);

            this.ParameterPattern       = "%param-type %param-value %separator , %";
            EnterFunctionPattern        = "%timestamp: [%thread-id] %function-name( %parameters ) called [%file-path: %line-num]";
            ExitFunctionPattern         = "%timestamp: [%thread-id] %function-name( %parameters ) completed [%file-path: %line-num]";
            ExceptionPattern            = "%timestamp: [%log-level] %exception-dump";
            MessagePattern              = "%timestamp: [%log-level] %message";
        }

        #region ILogger Members

        #region IsXXXEnabled properties
        public LogLevel Level { get; set; }

        public bool IsDebugEnabled
        {
            get
            {
                // Each level requires all of its low bits: debug needs 31 (five bits), info 15,
                // warn 7, error 3.
                var mask = 31;
                var loggerLvl = (int)this.Level & mask;

                return loggerLvl == mask;
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                var mask = 15;
                var loggerLvl = (int)this.Level & mask;

                return loggerLvl == mask;
            }
        }

        public bool IsWarnEnabled
        {
            get
            {
                var mask = 7;
                var loggerLvl = (int)this.Level & mask;

                return loggerLvl == mask;
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                var mask = 3;
                var loggerLvl = (int)this.Level & mask;

                return loggerLvl == mask;
            }
        }
        #endregion

        #region Parameter methods
        public string ParameterPattern { get; set; }

        /// <summary>
        /// Lists parameters to record with function.
        /// </summary>
        /// <param name="parameters">Parameters to list</param>
        public string Params(params object[] parameters)
        {
            // Convert the individual parameters to strings
            var paramDescs =
                from param in parameters
                select new
                    {
                        // A null parameter is described as "null" for both its type and value.
                        param = param,
                        paramType = param == null ? "null" : param.GetType().Name,
                    };

            var paramStrings =
                from paramDesc in paramDescs
                select GenerateParameter(paramDesc.paramType, paramDesc.param == null ? "null" : paramDesc.param.ToString());

            // Use the separator pattern to create a single parameter string.
            var separatorRegex = new Regex("%separator (?<separator>.*?)%");
            // Only the first %separator group is used, e.g. ", " from the default pattern; without
            // one, the parameters are joined with no separator.
            var matches = separatorRegex.Matches(this.ParameterPattern);
            var separator = "";
            if (matches.Count > 0)
                separator = matches[0].Groups["separator"].Value;

            return string.Join(separator, paramStrings);
        }

        private string GenerateParameter(string type, string value)
        {
            // The ParameterPattern, with its separator markup removed, is used as the per-parameter
            // template.
            var paramString = Regex.Replace(ParameterPattern, "%separator .*?%", "");
            paramString = paramString.Replace("%param-type", type);
            paramString = paramString.Replace("%param-value", value);

            return paramString;
        }
        #endregion

        private string ReplaceCommonPatterns(string pattern, LogLevel level)
        {
            var msg = pattern;

            // The id is read and incremented under the lock so that concurrent messages never
            // share an entry id.
            lock (m_idLock)
            {
                msg = msg.Replace("%entry-id", m_id.ToString());
                m_id++;
            }
            
            var date = DateTime.Now;
            // %timestamp is replaced before %time, so the longer token is not broken by the
            // shorter one.
            msg = msg.Replace("%timestamp", date.ToString());
            msg = msg.Replace("%date", date.ToShortDateString());
            msg = msg.Replace("%time", date.ToShortTimeString());
            msg = msg.Replace("%thread-id", Thread.CurrentThread.ManagedThreadId.ToString());
            msg = msg.Replace("%thread-name", Thread.CurrentThread.Name);
            msg = msg.Replace("%log-level", level.ToString());

            return msg;
        }
        
        #region Enter methods
        public string EnterFunctionPattern { get; set; }

        /// <summary>
        /// Logs entry into a function.
        /// </summary>
        /// <param name="level">Log level for this message.</param>
        /// <param name="parameters">Parameters passed to the function.</param>
        /// <param name="caller">Name of the function.</param>
        /// <param name="filepath">Path of the source file.</param>
        public void Enter(LogLevel level, string parameters = null, string caller = null, string filepath = null)
        {
            this.TrySubmit(level, this.BuildFunctionMessage(level, this.EnterFunctionPattern, parameters, caller, filepath));
        }
        #endregion

        #region Exit methods
        public string ExitFunctionPattern { get; set; }

        /// <summary>
        /// Logs exit from a function.
        /// </summary>
        /// <param name="level">Log level for this message.</param>
        /// <param name="parameters">Parameters passed to the function.</param>
        /// <param name="caller">Name of the function.</param>
        /// <param name="filepath">Path of the source file.</param>
        public void Exit(LogLevel level, string parameters = null, string caller = null, string filepath = null)
        {
            TrySubmit(level, this.BuildFunctionMessage(level, this.ExitFunctionPattern, parameters, caller, filepath));
        }

        private string BuildFunctionMessage(LogLevel level, string pattern, string parameters, string caller, string filepath)
        {
            var msg = this.ReplaceCommonPatterns(pattern, level);
            msg = msg.Replace("%function-name", caller);
            msg = msg.Replace("%file-path", filepath);
            msg = msg.Replace("%parameters", parameters);

            return msg;
        }
        #endregion

        #region Post exception methods

        public string ExceptionPattern  { get; set; }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="level">Log level for this message.</param>
        /// <param name="ex">Exception to log</param>
        public void Post(LogLevel level, Exception ex)
        {
            this.TrySubmit(level, this.BuildException(level, ex));
        }

        private string BuildException(LogLevel level, Exception ex)
        {
            var dumpStr = this.ReplaceCommonPatterns(this.ExceptionPattern, level);
            dumpStr = dumpStr.Replace("%exception-type", ex.GetType().Name);
            dumpStr = dumpStr.Replace("%exception-msg", ex.Message);
            dumpStr = dumpStr.Replace("%exception-dump", ex.ToString());
            dumpStr = dumpStr.Replace("%exception-st", ex.StackTrace);

            return dumpStr;
        }
        #endregion

        #region Write message methods

        public string MessagePattern { get; set; }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="level">Log level for this message.</param>
        /// <param name="message">Message to be logged.</param>
        public void Write(LogLevel level, string message)
        {
            this.TrySubmit(level, this.BuildMessage(level, message));
        }

        private string BuildMessage(LogLevel level, string logMsg)
        {
            var msg = this.ReplaceCommonPatterns(this.MessagePattern, level);
            msg = msg.Replace("%message", logMsg);

            return msg;
        }
        #endregion

        /// <summary>
        /// Submits the message if the log level of this logger includes the log level of the message.
        /// </summary>
        /// <param name="level">Log level of the message.</param>
        /// <param name="message">Message to log.</param>
        private void TrySubmit(LogLevel level, string message)
        {
            // A message is written only when every bit of its level is also set in Level.
            if ((this.Level & level) != level)
                return;

            this.Submit(message);
        }

        private void Submit(string message)
        {
            lock (m_writeLock)
            {
                if (m_writer != null)
                {
                    m_writer.WriteLine(message);
                    // Flushing after every line keeps the file complete if the process ends without
                    // Dispose.
                    m_writer.Flush();
                }
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (m_writer != null)
            {
                m_writer.Close();
                // Nulling the writer makes later writes silently do nothing instead of failing.
                m_writer = null;
            }
        }
        #endregion

        #endregion
    }
}
