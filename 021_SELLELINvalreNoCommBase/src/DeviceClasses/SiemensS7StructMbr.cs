/*
 * Extends a struct member with an S7 data type string, which is kept in the S7DaType XML
 * attribute. A difference in that string counts as a change when this member is compared with
 * another S7 member.
 */
using System;

using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class SiemensS7StructMbr : StructMbr
    {
        public SiemensS7StructMbr(string name, BinaryDataType type, int offset) : base(name, type, offset)
        {
        }

        public SiemensS7StructMbr(IXmlElement elem) : base(elem)
        {
            s7DataType = elem.GetAttribute("S7DaType");
        }
        private string s7DataType;
        public string S7DataType { get { return s7DataType; } set { s7DataType = value; } }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SiemensS7");
            elem.SetAttribute("S7DaType", s7DataType);

            return elem;
        }

        /// <summary>
        /// The base comparison runs first. The S7 data type is compared only when newTag is also a
        /// SiemensS7StructMbr; for any other tag the base result alone decides. String.Compare
        /// treats two nulls as equal.
        /// </summary>
        public override bool AnyChangesMade(YFTag newTag)
        {
            if (base.AnyChangesMade(newTag))
                return true;

            SiemensS7StructMbr structMbr = newTag as SiemensS7StructMbr;
            if (structMbr != null)
            {
                if (String.Compare(S7DataType, structMbr.S7DataType) != 0)
                    return true;
            }
            return false;
        }
    }
}
