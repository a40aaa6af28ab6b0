/*
 * Represents a struct member for the S7 Enhanced driver that carries an extra S7EnhDaType string,
 * read from and written back to the XML "S7EnhDaType" attribute alongside the base member data.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class SiemensS7EnhStructMbr : StructMbr
    {
        private string s7EnhDaType; // S7Enh DA type
        public string S7EnhDaType  { get => s7EnhDaType; set => s7EnhDaType = value; }

        public SiemensS7EnhStructMbr(string name, BinaryDataType type, int offset) : base(name, type, offset)
        { }

        public SiemensS7EnhStructMbr(XmlElement elem) : base(elem)
        {
            s7EnhDaType = elem.GetAttribute("S7EnhDaType");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            // Set after the base export, so it replaces any Type the base wrote and marks the
            // element for this driver.
            elem.SetAttribute("Type", "SiemensS7Enh");
            elem.SetAttribute("S7EnhDaType", s7EnhDaType);
            return elem;
        }
    }
}
