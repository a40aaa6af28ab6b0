/*
 * Names a list of tag paths to read. The paths travel as TagPath child elements with a Value
 * attribute. CheckPermissions accepts any user, and this class's Execute only answers Failure.
 */
using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ReadTagsCommand : Command
    {
        public IList<string> TagPaths;

        public ReadTagsCommand(IList<string> tagPaths)
        {
            // The caller's list is stored as given, not copied.
            TagPaths = tagPaths;
        }

        public ReadTagsCommand(XmlElement elem)
            : base(elem)
        {
            TagPaths = new List<string>();
            // SelectNodes returns children in document order, so the paths read back in the order
            // Export wrote them.
            foreach (XmlElement tagElem in elem.SelectNodes("TagPath"))
            {
                TagPaths.Add(tagElem.GetAttribute("Value"));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ReadTagsCommand");
            foreach (string tagPath in TagPaths)
            {
                XmlElement tagElem = doc.CreateElement("TagPath");
                tagElem.SetAttribute("Value", tagPath);
                elem.AppendChild(tagElem);
            }
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        public override CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }   
    }
}
