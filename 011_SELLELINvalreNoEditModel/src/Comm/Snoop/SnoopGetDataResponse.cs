/*
 * Success response carrying a list of SnoopEntry objects, each exported as its own child element
 * and rebuilt from those elements on read.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm.Snoop
{
    public class SnoopGetDataResponse : CommandResponse
    {
        public List<SnoopEntry> Entries = new List<SnoopEntry>();

        public SnoopGetDataResponse(int cmdId, List<SnoopEntry> entries) : base(cmdId, CommandResponse.CommandStatus.Success)
        {
            this.Entries = entries;
        }

        public SnoopGetDataResponse(XmlElement elem) : base(elem)
        {
            // GetElementsByTagName matches SnoopEntry elements at any depth below elem, not only
            // direct children. Entries starts as an empty list, so this loop can append to it.
            foreach (XmlElement entryElem in elem.GetElementsByTagName("SnoopEntry"))
            {
                this.Entries.Add(new SnoopEntry(entryElem));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SnoopGetDataResponse");
            foreach (SnoopEntry entry in Entries)
            {
                elem.AppendChild(entry.Export(doc));
            }
            return elem;
        }
    }
}
