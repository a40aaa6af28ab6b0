/*
 * Successful reply carrying a list of integers. Each one is written as an Int child element with a
 * Value attribute, so 7 and -3 become <Int Value="7"/> and <Int Value="-3"/>.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class IntListResponse : CommandResponse
    {
        /// <summary>
        /// Starts empty so the XML constructor can append to it; the other constructor replaces it
        /// with the caller's list.
        /// </summary>
        public IList<int> values = new List<int>(); // List<int>

        public IntListResponse(int cmdId, IList<int> values)
            : base(cmdId, CommandResponse.CommandStatus.Success)
        {
            this.values = values;
        }

        public IntListResponse(IXmlElement elem)
            : base(elem)
        {
            IXmlNodeList intElems = elem.SelectNodes("Int");
            foreach (IXmlElement intElem in intElems)
            {
                // Using the invariant culture on both read and write keeps the text form
                // independent of the machine's culture. A missing or non-numeric Value throws.
                this.values.Add(
                    int.Parse(intElem.GetAttribute("Value"),
                              System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "IntListResponse");
            foreach (int i in values)
            {
                IXmlElement valElem = doc.CreateElement("Int");
                valElem.SetAttribute("Value", i.ToString(
                        System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                elem.AppendChild(valElem);
            }

            return elem;
        }
    }
}
