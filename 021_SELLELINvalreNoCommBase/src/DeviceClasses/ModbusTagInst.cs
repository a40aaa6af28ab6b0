/*
 * Handles Modbus tag addresses, which are strings such as "x400012_F32_x10": "x" followed by the
 * register digit, a five-digit offset, an optional data type token and an optional "x"-prefixed
 * array size. ParseMBAddress splits such a string into display strings, and CreateMBAddress builds
 * one back from them. The instance methods use that round trip to recompute RegName when an array
 * element's position or the tag type changes. IncrementOffset and GetDataSize turn element counts
 * into register counts.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class ModbusTagInst : TagInst
    {
        public ModbusTagInst(DevInst parent, string name, BinaryDataType type)
            : base(parent,name,type)
        { }

        public ModbusTagInst(IXmlElement elem) : base(elem)
        {
        }

        /// <summary>
        /// Sets the "Type" attribute to "MBM" on the element the base class exported.
        /// </summary>
        override public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "MBM");

            return elem;
        }

        /// <summary>
        /// Example: "x400012_F32_x10" gives "Holding Register (4)", "FLOAT32", offset "00012"
        /// (leading zeros kept) and array size "10". Defaults of "", "", "0", "0" remain for any
        /// part that cannot be read.
        /// </summary>
        public static void ParseMBAddress(string addr, out string strRegType, out string strType, out string strOffset, out string strArrDim)
        {
            strRegType = "";
            strType = "";
            strOffset = "0";
            strArrDim = "0";
            string[] tok = addr.Split('_');
            // An address too short or not starting with 'x' keeps all the defaults; an empty
            // string splits into one empty token and also lands here.
            if (tok.Length == 0 || tok[0].Length < 3 || tok[0][0] != 'x') return;

            // The offset is taken before the register digit is checked, so the cases below can
            // still keep or reset it.
            strOffset = tok[0].Substring(2);

            switch (tok[0][1])
            {
                case '0':
                case '1':
                    strRegType = (tok[0][1] == '0') ? "Coil (0)" : "Status Bit (1)";
                    strType = "BOOL";
                    if (tok.Length > 1 && tok[1].Length > 1)
                        strArrDim = tok[1].Substring(1);
                    break;
                case '3':
                case '4':
                    // A register address with no type token returns with the offset set but the
                    // register type still empty; an unknown type token returns with the register
                    // type set but the data type empty.
                    if (tok.Length < 2) return;
                    strRegType = (tok[0][1] == '3') ? "Input Register (3)" : "Holding Register (4)";
                    switch (tok[1])
                    {
                        case "I16": strType = "INT16"; break;
                        case "U16": strType = "UINT16"; break;
                        case "I32": strType = "INT32"; break;
                        case "U32": strType = "UINT32"; break;
                        case "F32": strType = "FLOAT32"; break;
                        default: return;
                    }
                    if (tok.Length > 2 && tok[2].Length > 1)
                        strArrDim = tok[2].Substring(1);
                    break;
                // A register digit other than 0, 1, 3 or 4 resets the offset, leaving every output
                // at its default.
                default:
                    strOffset = "0";
                    break;
            }
        }
        /// <summary>
        /// With bAddr true, ("Holding Register (4)", "FLOAT32", "12", "10") gives
        /// "x400012_F32_x10"; with bAddr false it gives just "H00012". An unmatched register type
        /// leaves no prefix.
        /// </summary>
        public static string CreateMBAddress(string regType, string dataType, string offset, string arrDim, bool bAddr)
        {
            string result = "";
            switch (regType)
            {
                case "Coil (0)":
                    if (bAddr)
                        result = "x0";
                    else
                        result = "C";
                    break;
                case "Status Bit (1)":
                    if (bAddr)
                        result = "x1";
                    else
                        result = "S";
                    break;
                case "Input Register (3)":
                    if (bAddr)
                        result = "x3";
                    else
                        result = "I";
                    break;
                case "Holding Register (4)":
                    if (bAddr)
                        result = "x4";
                    else
                        result = "H";
                    break;
            }
            // Appends 5 minus the offset length zeros, so "12" becomes "00012"; an offset of five
            // or more digits gets no padding.
            for (int i = 5 - offset.Length; i-- > 0; result += '0') ;
            result += offset;

            if (bAddr)
            {
                switch (dataType)
                {
                    case "INT16": result += "_I16"; break;
                    case "UINT16": result += "_U16"; break;
                    case "INT32": result += "_I32"; break;
                    case "UINT32": result += "_U32"; break;
                    case "FLOAT32": result += "_F32"; break;
                }

                // A size of "0" or empty adds no array suffix, matching the "0" default that
                // ParseMBAddress returns.
                if (!string.IsNullOrEmpty(arrDim) && arrDim != "0")
                    result += "_x" + arrDim;

            }
            return result;
        }
        /// <summary>
        /// An unparsable offset counts as 0. Example: "00012", FLOAT32 on a device whose
        /// RegAddrType is not "32bit", increment 3 gives 12 + 2*3 = "18", which has no padding
        /// until CreateMBAddress adds it.
        /// </summary>
        public static string IncrementOffset(ModbusDevInst dev, string dataType, string strOffset, int increment)
        {
            int val = 0;
            Int32.TryParse(strOffset,
                               System.Globalization.NumberStyles.Integer,
                               System.Globalization.CultureInfo.InvariantCulture,
                               out val);
            val += GetDataSize(dev, dataType) * increment;
            return val.ToString();
        }
        /// <summary>
        /// Gives the registers per element; an unknown data type returns 0, which leaves offsets
        /// unchanged.
        /// </summary>
        static int GetDataSize(ModbusDevInst dev, string dataType)
        {
            switch (dataType)
            {
                case "BOOL":
                case "INT16":
                case "UINT16":
                    return 1;
                case "INT32":
                case "UINT32":
                case "FLOAT32":
                    // 32-bit values take one register only when the device's RegAddrType is
                    // exactly "32bit"; otherwise they take two.
                    if (dev.RegAddrType == "32bit")
                        return 1;
                    else
                        return 2;
            }
            return 0;
        }


        /// <summary>
        /// Nothing changes unless the parent tag is a ModbusTagInst.
        /// </summary>
        override public void CalculateAddress(TagInst parentTagInst, int subscript)
        {
            ModbusTagInst mbTag = parentTagInst as ModbusTagInst;
            if (mbTag != null)
                CalculateMBAddress(mbTag, subscript);
        }

        /// <summary>
        /// Keeps the parent's register and data type and shifts its offset by this tag's array size
        /// times the subscript. Example: parent "x400012_F32_x10", own ArrayDims[0] = 4, subscript
        /// 2, two registers per value: 12 + 8*2 = 28, giving "x400028_F32_x4".
        /// </summary>
        public void CalculateMBAddress(ModbusTagInst parentTagInst, int subscript)
        {
            ModbusDevInst dev = Parent as ModbusDevInst;
            if (Parent == null) return;

            string strRegType, strType, strOffset, strArrDim;
            ParseMBAddress(parentTagInst.RegName, out strRegType, out strType, out strOffset, out strArrDim);

            int arrSize;
            if (Type.ArrayDims != null)
            {
                arrSize = Type.ArrayDims[0];
                strArrDim = arrSize.ToString();
            }
            else
            {
                arrSize = 1;
                strArrDim = "0";
            }

            int inc = arrSize * subscript; // assuming only 1 dimension.
            strOffset = ModbusTagInst.IncrementOffset(dev, strType, strOffset, inc);

            RegName = ModbusTagInst.CreateMBAddress(strRegType, strType, strOffset, strArrDim, true);
        }

        /// <summary>
        /// Keeps the register type, offset and array size, and replaces the data type with
        /// type.BaseType as text; a type suffix is added only if that text is one of the five names
        /// CreateMBAddress knows.
        /// </summary>
        override public void UpdateType(BinaryDataType type, TagInst parentTag)
        {
            Type = type;
            string strRegType, strType, strOffset, strArrDim;
            ParseMBAddress(RegName, out strRegType, out strType, out strOffset, out strArrDim);
            RegName = ModbusTagInst.CreateMBAddress(strRegType, type.BaseType.ToString(), strOffset, strArrDim, true);
        }

        /// <summary>
        /// Only offset and register type count, compared as strings; a different data type or array
        /// size alone returns false.
        /// </summary>
        override public bool IsAddressChanged(TagInst newTagInst)
        {
            ModbusTagInst oldTag = newTagInst as ModbusTagInst;
            if (oldTag == null) return false;

            string strRegTypeOld, strTypeOld, strOffsetOld, strArrDimOld;
            ParseMBAddress(oldTag.RegName, out strRegTypeOld, out strTypeOld, out strOffsetOld, out strArrDimOld);
            string strRegTypeNew, strTypeNew, strOffsetNew, strArrDimNew;
            ParseMBAddress(RegName, out strRegTypeNew, out strTypeNew, out strOffsetNew, out strArrDimNew);

            if (strOffsetNew != strOffsetOld || strRegTypeNew != strRegTypeOld)
                return true;
            else
                return false;
        }

    }
}
