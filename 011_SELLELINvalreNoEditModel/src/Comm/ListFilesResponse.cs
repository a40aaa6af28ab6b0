using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// A response to a ListFilesCommand that contains the list of files.
    /// </summary>
    public class ListFilesResponse : CommandResponse {
        /// <summary>
        /// The files.
        /// </summary>
        private IList<FileDetails> files;

        /// <summary>
        /// The files.
        /// </summary>
        public IList<FileDetails> Files {
            get { return files; }
        }

        /// <summary>
        /// Create a new list files response.
        /// </summary>
        /// <param name="cmdId">The command ID of the command this response adheres to.</param>
        /// <param name="files">The files.</param>
        public ListFilesResponse(int cmdId, IList<FileDetails> files) : base(cmdId, CommandStatus.Success) {
            // The list is held by reference, not copied.
            this.files = files;
        }

        /// <summary>
        /// Create a new list files response.
        /// </summary>
        /// <param name="cmdId">The command ID of the command this response adheres to.</param>
        /// <param name="files">The files.</param>
        public ListFilesResponse(int cmdId, FileDetails[] files) : base(cmdId, CommandStatus.Success) {
            // Copies the array into a new list, so later changes to the array do not affect the
            // response. A null array throws.
            this.files = new List<FileDetails>();
            foreach (FileDetails file in files) {
                this.files.Add(file);
            }
                
        }

        /// <summary>
        /// Create a list files response from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListFilesResponse(XmlElement elem) : base(elem) {
            files = new List<FileDetails>();
            // Starts empty, so a response with no File children yields an empty list.
            foreach (XmlElement fileElem in elem.SelectNodes("File")) {
                FileDetails f = new FileDetails(fileElem);
                files.Add(f);
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListFilesResponse");

            foreach (FileDetails f in files) {
                // Each FileDetails element must be named File for the xml constructor to read it
                // back. Order is preserved.
                XmlElement fElem = f.Export(doc);
                elem.AppendChild(fElem);
            }

            return elem;
        }
    }
}
