/*
 * Returns raw tag data as a byte array with status ReadTags; for transport the bytes are encoded
 * as one Base64 attribute named Data.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ReadTagsResponse : CommandResponse, IXMLExportable
    {
        public byte[] Data;
        
        public ReadTagsResponse(int cmdId, byte[] data) : 
                                base(cmdId, CommandStatus.ReadTags)
        {
            Data = data;
        }

        public ReadTagsResponse(XmlElement elem) : base(elem)
        {
            // A missing attribute is an empty string, which decodes to an empty array.
            Data = Convert.FromBase64String(elem.GetAttribute("Data"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ReadTagsResponse");
            elem.SetAttribute("Data", System.Convert.ToBase64String(Data));
            return elem;
        }
    }
}
