using System;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;
using System.IO;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Lists the files in a particular directory.
    /// </summary>
    public class ListFilesCommand : Command
    {
        /// <summary>
        /// The path to check.
        /// </summary>
        public string Path;

        /// <summary>
        /// True if we should return the stats for logfiles (which can only be read while the service is stopped)
        /// </summary>
        public bool HandleLogFiles;

        /// <summary>
        /// The pattern to match
        /// </summary>
        public string Pattern;

        /// <summary>
        /// Create a list files command.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="handleLogFiles">True if we should return the stats for logfiles (which can only be read while the service is stopped)</param>
        /// <param name="pattern"></param>
        public ListFilesCommand(string path, bool handleLogFiles, string pattern)
        {
            this.Path = path;
            this.HandleLogFiles = handleLogFiles;
            this.Pattern = pattern;
        }

        /// <summary>
        /// Create a ListFilesCommand from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListFilesCommand(XmlElement elem) : base(elem)
        {
            Path = elem.GetAttribute("Path");
            // HandleLogFiles is required, and bool.Parse throws if it is missing. Path and Pattern
            // load as empty strings when absent.
            HandleLogFiles = bool.Parse(elem.GetAttribute("HandleLogFiles"));
            Pattern = elem.GetAttribute("Pattern");
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListFilesCommand");
            elem.SetAttribute("Path", Path);
            elem.SetAttribute("HandleLogFiles", HandleLogFiles.ToString());
            elem.SetAttribute("Pattern", Pattern);
            return elem;
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Any user passes; no permission is checked.
            return true;
        }

        //Docs from base class.
        //Executes the command.
        public override CommandResponse Execute(string username, Config config)
        {
            // The path goes through Util.MakePath before use. Directory.GetFiles throws if the
            // result does not exist, and that exception is not caught here.
            string path = Util.MakePath(this.Path);

            string[] fileNames;
            // A null or empty pattern lists every file. Otherwise the Directory.GetFiles wildcard
            // rules apply, for example "*.log".
            if (string.IsNullOrEmpty(Pattern)) fileNames = Directory.GetFiles(path);
            else fileNames = Directory.GetFiles(path, Pattern);

            List<FileDetails> details = new List<FileDetails>();

            foreach (string filename in fileNames)
            {
                // Errors are handled per file: a file that vanishes or cannot be read is logged
                // and left out, and the rest are still returned.
                try
                {
                    FileInfo fInfo = new FileInfo(filename);
                    // Goes through the virtual method so a subclass can report a different size.
                    // By default this is the length from FileInfo.
                    long length = GetFileLength(filename, fInfo.Length);
                    // Only the file name is returned, not the full path.
                    details.Add(new FileDetails(fInfo.Name, fInfo.LastWriteTime, length));
                }
                catch (Exception e)
                {
                    SystemLog.Error("Exception while getting file information for " + filename + ": " + e.Message);
                }
            }

            return new ListFilesResponse(CmdId, details);
        }

        /// <summary>
        /// Most of the time we return the final file size.  But the service readfiles need to report the current size.
        /// </summary>
        /// <param name="filename">The file we're handling.</param>
        /// <param name="actualLength"></param>
        /// <returns>The file size to report in the file details.</returns>
        protected virtual long GetFileLength(string filename, long actualLength)
        {
            // The base behaviour reports the size FileInfo gave.
            return actualLength;
        }
    }
}
