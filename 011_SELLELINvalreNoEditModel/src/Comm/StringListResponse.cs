/*
 * Success response holding an ordered list of strings. Each item is written as one String child
 * element with the text in a Value attribute and read back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response containing a list of strings
    /// </summary>
    public class StringListResponse : CommandResponse
    {
        private IList<string> strings;

        public IList<string> Strings
        {
            get { return strings; }
        }


        /// <summary>
        /// Keeps the caller's list itself, so later changes to that list show up in Strings and in
        /// Export.
        /// </summary>
        public StringListResponse(int cmdId, IList<string> strings) : base(cmdId, CommandStatus.Success)
        {
            this.strings = strings;
        }

        /// <summary>
        /// Copies the array into a new List, so later changes to the array do not affect the
        /// response.
        /// </summary>
        public StringListResponse(int cmdId, string[] strings) : base(cmdId, CommandStatus.Success)
        {
            this.strings = new List<string>();
            foreach (string s in strings)
            {
                this.strings.Add(s);
            }
        }

        public StringListResponse(XmlElement elem) : base(elem)
        {
            strings = new List<string>();
            // The relative XPath "String" selects only the direct String children of elem.
            foreach (XmlElement stringElem in elem.SelectNodes("String"))
            {
                strings.Add(stringElem.GetAttribute("Value"));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);

            child.SetAttribute("Type", "StringListResponse");

            foreach (string s in strings)
            {
                XmlElement strelem = doc.CreateElement("String");
                strelem.SetAttribute("Value", s);
                child.AppendChild(strelem);
            }

            return child;
        }
    }
}
