using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// The response sent when a file has been created.
    /// </summary>
    public class FileCreatedResponse : CommandResponse
    {
        /// <summary>
        /// Details of the file
        /// </summary>
        private FileDetails file;

        /// <summary>
        /// Public accessor for the file details
        /// </summary>
        public FileDetails FileDetails
        {
            get { return this.file; }
        }
        #region Serialization
        /// <summary>
        /// Construct a file created response based on an existing FileDetails object.
        /// </summary>
        public FileCreatedResponse(int cmdId, FileDetails file)
            : base(cmdId, CommandStatus.FileCreated)
        {
            this.file = file;
        }

        /// <summary>
        /// Construct a response from an XML element
        /// </summary>
        /// <param name="elem">XML element containing the response</param>
        public FileCreatedResponse(XmlElement elem)
            : base(elem)
        {
            // A missing File child is rejected here with ConfigException, so an instance built
            // from XML always has FileDetails.
            XmlElement fileElem = elem.SelectSingleNode("File") as XmlElement;
            if (fileElem == null)
            {
                throw new ConfigException("File details are required.");
            }
            this.file = new FileDetails(fileElem);
        }

        /// <summary>
        /// Export to XML
        /// </summary>
        /// <param name="doc">XmlDocument to be used when creating elements.</param>
        /// <returns>XmlElement containing response data</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement element = base.Export(doc);
            element.SetAttribute("Type", "FileCreatedResponse");
            // Export dereferences the file details, so the cmdId constructor must be given a
            // non-null FileDetails.
            element.AppendChild(this.file.Export(doc));
            return element;
        }
        #endregion Serialization
    }
}
