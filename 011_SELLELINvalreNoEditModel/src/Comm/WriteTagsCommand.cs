/*
 * Carries a list of tag paths and a byte payload, and requires the EDIT_DEVTREE permission. Paths
 * travel as TagPath child elements with a Value attribute, and the bytes as a Base64 Data
 * attribute on the command element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Functoids;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// WriteTagsCommand allows GUI to write one or more tags from the Routing Editor
    /// </summary>
    public class WriteTagsCommand : Command
    {
        public List<string> TagPaths;
        public byte[] Data;

        public WriteTagsCommand(List<string> tagPaths, byte[] data)
        {
            this.TagPaths = tagPaths;
            this.Data = data;
        }

        public WriteTagsCommand(XmlElement elem) : base(elem)
        {
            TagPaths = new List<string>();
            // Only direct TagPath children are read, in document order, so the list keeps the
            // order Export wrote.
            foreach (XmlElement tagElem in elem.SelectNodes("TagPath"))
            {
                TagPaths.Add(tagElem.GetAttribute("Value"));
            }

            // A missing Data attribute reads as an empty string, which decodes to an empty array;
            // text that is not valid Base64 makes FromBase64String throw a FormatException.
            Data = Convert.FromBase64String(elem.GetAttribute("Data"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);

            child.SetAttribute("Type", "WriteTagsCommand");

            foreach (string tp in TagPaths)
            {
                XmlElement tpelem = doc.CreateElement("TagPath");
                tpelem.SetAttribute("Value", tp);
                child.AppendChild(tpelem);
            }

            child.SetAttribute("Data", Convert.ToBase64String(Data));

            return child;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
           return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        public override CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
