using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// List the files in a directory.
    /// </summary>
    public class ListFilesCommand : Command
    {
        public enum ELogFileType
        {
            Normal,
            RavenSystemLog,
            RavenAuditLog
        };

        /// <summary>
        /// the name of the /root directory.
        /// </summary>
        public string Path;
        /// <summary>
        /// Log files should be handled differently.
        /// Not implemented in the appliance.
        /// </summary>
        public bool HandleLogFiles;
        /// <summary>
        /// Perform the LIST _FIND command with this pattern.
        /// e.g. "*.xml;*.csv" lists all .xml and .csv files.
        /// </summary>
        public string Pattern;

        private ELogFileType m_logFileType;

        /// <summary>
        /// URI to request data from
        /// </summary>
        public override string URL
        {
            get
            {
                // The two log types go to core log endpoints with GET. Normal listings go to the
                // appliance listfiles endpoint with POST.
                switch (m_logFileType)
                {
                    case ELogFileType.RavenSystemLog:
                        return "/runtime/core/logs";
                    case ELogFileType.RavenAuditLog:
                        return "/runtime/core/audit/files";
                    default:
                        return "/runtime/appliance/listfiles";
                }
            }
        }

        /// <summary>
        /// Returns the proper request method for the type of log file.
        /// </summary>
        public override int HTTPMethod
        {
            get 
            { 
                switch(m_logFileType)
                {
                    case ELogFileType.RavenSystemLog:
                    case ELogFileType.RavenAuditLog:
                        return (int)HTTPCommandMethod.Get;
                    default:
                        return (int)HTTPCommandMethod.PostXml; 
                }
            }
        }

        /// <summary>
        /// Special method to support the GET log file directory listing request.
        /// </summary>
        /// <param name="strResponse"></param>
        /// <param name="commandFactories"></param>
        /// <returns></returns>
        public override CommandResponse ConvertResponse(string strResponse, CommandFactorySet commandFactories)
        {
            // Only the log-file types parse the response here. Normal listings use the base
            // conversion.
            switch(m_logFileType)
            {
                case ELogFileType.RavenSystemLog:
                case ELogFileType.RavenAuditLog:
                    break;
                default:
                    return base.ConvertResponse(strResponse, commandFactories);
            }

            List<FileDetails> files = new List<FileDetails>();

            AddFilesFromJSONString(strResponse, files);

            var response = new ListFilesResponse(CmdId, files);
            
            return response;
        }

        /// <summary>
        /// Iterate through the JSON string looking for file details.
        /// </summary>
        /// <param name="strJSON"></param>
        /// <param name="files"></param>
        public void AddFilesFromJSONString(string strJSON, List<FileDetails> files)
        {
            // Reads objects one after another until GetNextFileFromJSON returns -1. An empty or
            // brace-free response gives an empty list.
            for (int nStart = 0; nStart != -1; )
                nStart = GetNextFileFromJSON(nStart, strJSON, files);
        }

        /// <summary>
        /// Reads the next JSON object from startPos and adds it to files if it matches the log file type.
        /// </summary>
        /// <param name="startPos">the position to search from</param>
        /// <param name="strJSON">the JSON text</param>
        /// <param name="files">the list to add to</param>
        /// <returns>the position after the object, or -1 if there is none</returns>
        private int GetNextFileFromJSON(int startPos, string strJSON, List<FileDetails> files)
        {
            startPos = strJSON.IndexOf('{', startPos);

            if (startPos == -1)
                return -1;
            // Each object ends at the first closing brace after its opening one. This only works
            // when file entries hold no nested objects and no "}" inside their strings.
            int endPos = strJSON.IndexOf('}', startPos);
            if (endPos == -1)
                return -1;
            string strJSONItem = strJSON.Substring(startPos, endPos - startPos + 1);

            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Every value must deserialize as a string. A number or boolean value in an entry
            // makes this throw.
            var d = jss.Deserialize<Dictionary<string, string>>(strJSONItem);
            string strName = "";
            DateTime dt = new DateTime();
            foreach(var item in d)    
            {
                if (item.Key == "FileName")
                    strName = item.Value;
                else if (item.Key == "Timestamp")
                {
                    // T and Z are replaced by spaces so the text parses as local date-time, and
                    // the UTC marker is dropped. For example, "2020-01-02T03:04:05Z" becomes
                    // "2020-01-02 03:04:05 ".
                    string strDateTime = item.Value.Replace('T', ' ');
                    strDateTime = strDateTime.Replace('Z', ' ');
                    // When parsing fails, dt stays DateTime.MinValue and the file is still added.
                    DateTime.TryParse(strDateTime, out dt);
                }
            }

            // Entries are kept only when the name contains "Raven" or "Audit", by case-sensitive
            // substring match. Sizes are always reported as 0.
            switch(m_logFileType)
            {
                case ELogFileType.RavenSystemLog:
                {
                    if(strName.Contains("Raven"))
                    {
                        FileDetails fd = new FileDetails(strName, dt, 0);
                        files.Add(fd);
                    }
                    break;
                }
                case ELogFileType.RavenAuditLog:
                {
                    if(strName.Contains("Audit"))
                    {
                        FileDetails fd = new FileDetails(strName, dt, 0);
                        files.Add(fd);
                    }
                    break;
                }
            }

            // Returning the position after "}" lets the next search start past this object.
            return endPos + 1;
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="path">the name of the /root directory.</param>
        /// <param name="handleLogFiles">Standard log files should be handled differently.</param>
        /// <param name="pattern">Perform the LIST _FIND command with this pattern.
        /// e.g. "*.xml;*.csv" lists all .xml and .csv files.</param>
        /// <param name="logFileType">the type of log file to list</param>
        public ListFilesCommand(string path, bool handleLogFiles, string pattern, ELogFileType logFileType)
            : base()
        {
            Path = path;
            HandleLogFiles = handleLogFiles;
            Pattern = pattern;

            m_logFileType = logFileType;
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="path">the name of the /root directory.</param>
        /// <param name="handleLogFiles">Standard log files should be handled differently.</param>
        /// <param name="pattern">Perform the LIST _FIND command with this pattern.
        /// e.g. "*.xml;*.csv" lists all .xml and .csv files.</param>
        public ListFilesCommand(string path, bool handleLogFiles, string pattern)
            : base()
        {
            Path = path;
            HandleLogFiles = handleLogFiles;
            Pattern = pattern;

            m_logFileType = ELogFileType.Normal;
        }
        
        /// <summary>
        /// Constructor from an XML element
        /// </summary>
		/// <param name="elem"></param>
        public ListFilesCommand(IXmlElement elem)
            : base(elem)
        {
            // The log file type is not serialized, so a command rebuilt from XML always behaves as
            // Normal.
            Path = elem.GetAttribute("Path");
            // This throws when HandleLogFiles is missing or not a valid boolean.
            HandleLogFiles = Boolean.Parse(elem.GetAttribute("HandleLogFiles"));
            Pattern = elem.GetAttribute("Pattern");
        }

        /// <summary>
        /// Export command to an XML element
        /// </summary>
        /// <param name="doc"></param>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListFilesCommand");
            elem.SetAttribute("Path", Path);
            elem.SetAttribute("HandleLogFiles", HandleLogFiles.ToString());
            elem.SetAttribute("Pattern", Pattern);
            return elem;
        }

        /// <summary>
        /// Any session may send this message.
        /// </summary>
        /// <param name="provider"></param>
        /// <returns>true always</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }

        /// <summary>
        /// Returns the actual file length (overridden in native implementation)
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="actualLength"></param>
        /// <returns></returns>
        protected virtual long GetFileLength(string filename, long actualLength)
        {
            return actualLength;
        }
    }
}
