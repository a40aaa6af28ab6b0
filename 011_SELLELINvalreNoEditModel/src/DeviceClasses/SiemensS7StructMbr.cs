/*
 * Represents a struct member for the classic Siemens S7 driver that adds an S7DaType string,
 * loaded from and saved to the XML "S7DaType" attribute with the base member data.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class SiemensS7StructMbr : StructMbr
    {
        private string s7DataType; // the 15xx style data type enumeration
        public string S7DataType  { get => s7DataType; set => s7DataType = value; }

        public SiemensS7StructMbr(string name, BinaryDataType type, int offset) : base(name, type, offset)
        { }

        public SiemensS7StructMbr(XmlElement elem) : base(elem)
        {
            // XmlElement.GetAttribute returns an empty string when the attribute is absent, so
            // such XML loads with an empty data type.
            s7DataType = elem.GetAttribute("S7DaType");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            // Written after the base export, so this Type value replaces the base one.
            elem.SetAttribute("Type", "SiemensS7");
            elem.SetAttribute("S7DaType", s7DataType);
            return elem;
        }
    }
}
