/*
 * Filters log entries by matching each message against a regular expression. The Regex is rebuilt
 * on demand whenever the pattern or options differ from the last build. A null or unparsable
 * pattern leaves no regex, and then every entry passes.
 */
using System;
using System.Text.RegularExpressions;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer {
    public class RegexFilter : ILogFilter {
        string m_regexStr;
        RegexOptions m_options;
        Regex m_regex;

        /// <summary>
        /// Compiled is only the starting value; assigning Options replaces it.
        /// </summary>
        public RegexFilter() {
            Options = RegexOptions.Compiled;
        }

        public string Regex { get; set; }
        public RegexOptions Options { get; set; }

        public void GenerateRegex() {
            // Pattern and options are cached after every attempt, including a failed one. A bad
            // pattern is therefore not re-parsed on each Filter call until the pattern or options
            // change.
            if (m_regexStr != Regex || m_options != Options) {
                if (Regex != null) {
                    try {
                        m_regex = new Regex(Regex, Options);
                    }
                    catch (Exception) {
                        m_regex = null;
                    }
                }
                else
                    m_regex = null;
                m_regexStr = Regex;
                m_options = Options;
            }
        }

        public bool Filter(LogEntry entry) {
            GenerateRegex();
            // For example, the pattern "(" fails to parse, so m_regex is null and every entry is
            // accepted.
            return m_regex == null || m_regex.IsMatch(entry.Message);
        }

        public string Name {
            get { return "Regular expression filter"; }
        }
        public string Description {
            get { return "Filter log messages by matching log messages against a regular expression"; }
        }

        public bool HasIcon { get { return false; } }
        public bool HasSmallIcon { get { return false; } }
        public object SmallIcon { get { return null; } }
        public bool HasLargeIcon { get { return false; } }
        public object LargeIcon { get { return null; } }
    }
}
