/*
 * Carries the details of a file the appliance created back to the client, with the status
 * FileCreated, and writes or reads them as a child element of the response XML.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Reply of a command that made a file on the appliance; FileDetails tells the client what to
    /// download.
    /// </summary>
    public class FileCreatedResponse : CommandResponse
    {
        private FileDetails file;

        public FileDetails FileDetails
        {
            get { return this.file; }
        }

        public FileCreatedResponse(int cmdId, FileDetails file)
            : base(cmdId, CommandStatus.FileCreated)
        {
            this.file = file;
        }

        public FileCreatedResponse(IXmlElement elem)
            : base(elem)
        {
            IXmlElement fileElem = elem.SelectSingleNode("File") as IXmlElement;
            // A response read from XML without a File child is rejected with ConfigException
            // rather than left without details.
            if (fileElem == null)
            {
                throw new ConfigException("File details are required.");
            }
            this.file = new FileDetails(fileElem);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement element = base.Export(doc);
            element.SetAttribute("Type", "FileCreatedResponse");
            element.AppendChild(this.file.Export(doc));
            return element;
        }
    }
}
