/*
 * Has no payload of its own: Export adds only the Type attribute to what the base command writes,
 * and the XML constructor reads nothing extra.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class BFLicenseExpiredEvent : Command
    {
        public BFLicenseExpiredEvent()
        {
        }
        public BFLicenseExpiredEvent(XmlElement elem) : base(elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "BFLicenseExpiredEvent");
            return elem;
        }
    }
}
