/*
 * Represents a tag for the S7 Enhanced driver: its exported XML carries Type "SiemensS7Enh". When
 * its type is updated, it takes its S7EnhDaType from a struct member or parent tag of the same
 * Enhanced classes.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class SiemensS7EnhTagInst : TagInst
    {
        public SiemensS7EnhTagInst(DevInst parent, string name, BinaryDataType type) :
            base(parent, name, type)
        {

        }

        public SiemensS7EnhTagInst(XmlElement elem) :
            base(elem)
        { }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SiemensS7Enh");
            return elem;
        }

        public override void UpdateType(BinaryDataType type, StructMbr mbr)
        {
            this.Type = type;
            SiemensS7EnhStructMbr s7Mbr = mbr as SiemensS7EnhStructMbr;
            // A member of another class carries no S7EnhDaType, so only the binary type is
            // replaced and the tag keeps its current DA type.
            if (s7Mbr != null)
            {
                this.S7EnhDaType = s7Mbr.S7EnhDaType;
            }
        }
        public override void UpdateType(BinaryDataType type, TagInst parentTag)
        {
            this.Type = type;
            SiemensS7EnhTagInst s7ParentTag = parentTag as SiemensS7EnhTagInst;
            // The same rule holds for a parent tag: the DA type is copied only from another
            // Enhanced tag.
            if (s7ParentTag != null)
            {
                this.S7EnhDaType = s7ParentTag.S7EnhDaType;
            }
        }
    }
}
