/*
 * Carries file listings over the command channel. FileDetails holds one file's name, modification
 * time and size, and converts itself to and from a File XML element. ListFilesResponse is a
 * successful command response that wraps a list of these. On export the response writes its base
 * element, sets Type to ListFilesResponse and appends one File child per entry; the XML
 * constructor reverses this by reading every File child in document order. Modification times
 * travel as UTC epoch milliseconds.
 */
using SELLELIN.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SELLELIN.valreNo.CommBase 
{
    public class FileDetails : IXMLExportable
    {
        public string FileName { get; set; }
        public DateTime LastModified { get; set; }
        public Int64 FileSize { get; set; }

        public FileDetails()
        { }

        public FileDetails(string name, DateTime lastModified, Int64 size)
        {
            FileName = name;
            LastModified = lastModified;
            FileSize = size;
        }

        /// <summary>
        /// Milliseconds become ticks at 10,000 per millisecond, so 1,500 ms gives 15,000,000 ticks,
        /// 1.5 s after the Unix epoch in UTC, and the result is then shifted to local time.
        /// </summary>
        private DateTime ConvertJavaMillisecondsToDateTime(long javaMS)
        {
            DateTime UTCbaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return UTCbaseTime.Add(new TimeSpan(javaMS * TimeSpan.TicksPerMillisecond)).ToLocalTime();
        }


        /// <summary>
        /// Restore from XML
        /// </summary>
        /// <param name="elem">The element to parse</param>
        public FileDetails(IXmlElement elem)
        {
            FileName = elem.GetAttribute("Name");
            string modTime = elem.GetAttribute("LastModified");
            // An attribute that is not an integer makes long.Parse throw, and the value is then
            // read as a date string in the current culture.
            try
            {
                LastModified = ConvertJavaMillisecondsToDateTime(long.Parse(modTime, CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                LastModified = DateTime.Parse(modTime);     // Legacy format
            }
            FileSize = Int64.Parse(elem.GetAttribute("Size"), CultureInfo.InvariantCulture);
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement node = doc.CreateElement("File");
            node.SetAttribute("Name", FileName);
            // Epoch milliseconds in UTC, as the constructor reads them.
            long javaMS = (long)(LastModified.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            // The cast to long truncates fractional milliseconds, so a round trip through XML
            // drops anything finer than a millisecond.
            node.SetAttribute("LastModified", javaMS.ToString(CultureInfo.InvariantCulture.NumberFormat));
            node.SetAttribute("Size", FileSize.ToString(CultureInfo.InvariantCulture.NumberFormat));

            return node;
        }
    }

    public class ListFilesResponse : CommandResponse
    {
        private IList<FileDetails> files;

        public IList<FileDetails> Files
        { 
            get { return files; } 
        }

        public ListFilesResponse(int cmdId, IList<FileDetails> files)
            : base(cmdId, CommandStatus.Success)
        {
            // Keeps the caller's list itself, so later changes to that list show in Files.
            this.files = files;
        }

        public ListFilesResponse(int cmdId, FileDetails[] files)
            :base(cmdId, CommandStatus.Success)
        {
            // Copies the array into a new list, so the response does not share storage with the
            // caller's array.
            this.files = new List<FileDetails>();
            foreach (FileDetails file in files)
            {
                this.files.Add(file);
            }
        }


        public ListFilesResponse(IXmlElement elem) 
            :base(elem)
        {
            files = new List<FileDetails>();
            
            // The base constructor reads id and status; only File children are read here, in
            // document order.
            IXmlNodeList fileList = elem.SelectNodes("File");
            foreach (IXmlElement fileElem in fileList)
            {
                FileDetails fd = new FileDetails(fileElem);

                files.Add(fd);
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            // Written after the base export, so this value wins over any Type attribute already on
            // the element.
            elem.SetAttribute("Type", "ListFilesResponse");

            foreach (FileDetails fileDetails in files)
            {
                IXmlElement fileElem = fileDetails.Export(doc);
                elem.AppendChild(fileElem);
            }

            return elem;
        }
    }
}
