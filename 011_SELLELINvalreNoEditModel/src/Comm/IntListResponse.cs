using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// Response containing a list of integers.
    /// </summary>
    public class IntListResponse : CommandResponse {
        /// <summary>
        /// The integers in this response.
        /// </summary>
        public IList<int> values = new List<int>();

        /// <summary>
        /// Create a new integer response.
        /// </summary>
        /// <param name="cmdId">The command ID of the command this response adheres to.</param>
        /// <param name="values">The  integers</param>
        public IntListResponse(int cmdId, IList<int> values) : base(cmdId, CommandStatus.Success) {
            // Replaces the initialized list with the caller's list. The list is held by reference,
            // so later changes to it show up in the response.
            this.values = values;
        }

        /// <summary>
        /// Load the response from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public IntListResponse(XmlElement elem) : base(elem)
        {
            foreach (XmlElement node in elem.SelectNodes("Int"))
            {
                // Parsed with the invariant culture to match Export, so the result does not depend
                // on the machine's regional settings. A missing or non-numeric Value throws.
                values.Add(int.Parse(node.GetAttribute("Value"), NumberFormatInfo.InvariantInfo));
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "IntListResponse");

            foreach (int value in values)
            {
                XmlElement intElem = doc.CreateElement("Int");
                // Invariant formatting: for example, -1234 is written as "-1234", with no group
                // separators on any culture.
                intElem.SetAttribute("Value", value.ToString(CultureInfo.InvariantCulture.NumberFormat));
                elem.AppendChild(intElem);
            }

            return elem;
        }
    }
}
