/*
 * Describes a tag instance on a Siemens S7 device that carries an S7 data type and a textual
 * address such as "DB5 12.3". Static helpers split such an address into area, DB number, byte
 * offset and bit, rebuild it, and step it forward by a number of elements using per-type byte
 * sizes. CalculateS7Address and UpdateTagOffset chain these helpers: parse an address, adjust its
 * offset and bit, then rebuild it in the space-separated form. Export first copies the bit number
 * from Address into Type.BitId and then calls the base export.
 */
using System;
using System.Globalization;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class SiemensS7TagInst : TagInst
    {
        public SiemensS7TagInst(DevInst parent, string name, BinaryDataType type) : base(parent, name, type)
        {
        }
        /// <summary>
        /// Restores both the S7 data type and the address from the S7DaType and Address attributes.
        /// </summary>
        public SiemensS7TagInst(IXmlElement elem) : base(elem)
        {
            s7DataType = elem.GetAttribute("S7DaType");
            Address = elem.GetAttribute("Address");
        }

        private string s7DataType;
        public string S7DataType { get { return s7DataType; } set { s7DataType = value; } }
        public string Address;

        /// <summary>
        /// The base comparison runs first. The address and the S7 data type are then compared only
        /// when newTag is also an S7 tag instance.
        /// </summary>
        public override bool AnyChangesMade(YFTag newTag)
        {
            if (base.AnyChangesMade(newTag))
                return true;

            SiemensS7TagInst tagInst = newTag as SiemensS7TagInst;
            if (tagInst != null)
            {
                if (String.Compare(Address, tagInst.Address) != 0)
                    return true;

                if (String.Compare(S7DataType, tagInst.S7DataType) != 0)
                    return true;
            }
            return false;
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            // Export changes Type.BitId as a side effect, using the text after the last dot of
            // Address. For example, "DB5 12.3" sets BitId to 3. A non-numeric suffix sets it to 0,
            // because TryParse writes 0 on failure.
            int nPos = Address.LastIndexOf('.');
            if (nPos != -1) //have bit id
            {
                int nBitId = 0;
                string strBitId = Address.Substring(nPos + 1);
                int.TryParse(strBitId, NumberStyles.Integer, CultureInfo.InvariantCulture, out nBitId); 
                Type.BitId = nBitId;
            }

            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SiemensS7");
            elem.SetAttribute("S7DaType", s7DataType);
            elem.SetAttribute("Address", Address);
            return elem;
        }

        /// <summary>
        /// Parses the address into its parts, using defaults of "" for the area, "0" for the DB
        /// number, "0" for the offset and "0" for the bit. The bit is the text after the last dot,
        /// and it is removed before the area is parsed. For example, "DB5 12.3" gives bit "3" and
        /// leaves "DB5 12"; the 'D' case then takes "5" between the prefix and the space and parses
        /// "12" as the offset, giving DB, 5, 12, 3. Likewise "M 10.2" gives M, 0, 10, 2. An unknown
        /// first letter leaves the area empty and the offset 0.
        /// </summary>
        public static void ParseS7Address(string addr, out string strAddrType, out string strDBNumber, out string strOffset, out string strBitNumber)
        {
            strAddrType = "";
            strDBNumber = "0";
            strOffset = "0";

            //extract bit #
            int bitPos = addr.LastIndexOf('.');
            if (bitPos == -1)
            {
                strBitNumber = "0";
            }
            else
            {
                bitPos++;
                string strBitNum = addr.Substring(bitPos, addr.Length - bitPos);
                int bitNum = 0;
                // Reparsing normalizes the bit, so "03" becomes "3". Text that is not a number
                // becomes "0".
                if (int.TryParse(strBitNum, NumberStyles.Integer, CultureInfo.InvariantCulture, out bitNum))
                {
                    strBitNumber = bitNum.ToString();
                }
                else
                {
                    strBitNumber = "0";
                }
                addr = addr.Substring(0, bitPos - 1);                
            }
            // Input that was only a bit part, such as ".4", returns here with the default area, DB
            // number and offset.
            if (addr.Length == 0)
                return;
            
            // parse the offset
            int nOffset = 0;
            char chType = addr[0];
            switch (chType)
            {
                case 'I':
                    // Skipping two characters covers the area letter plus either the space written
                    // by CreateS7Address or a one-letter size marker. Both "I 4" and "IB4" give
                    // offset 4.
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out nOffset);
                    strAddrType = "I";
                    break;
                case 'Q':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out nOffset);
                    strAddrType = "Q";
                    break;
                case 'P':
                    // "P" areas are reported as "PI" or "PQ" and skip three characters, e.g. "PIB10"
                    // gives offset 10.
                    int.TryParse(addr.Substring(Math.Min(3, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out nOffset);
                    strAddrType = (addr.Length > 1 && addr[1] == 'Q') ? "PQ" : "PI";
                    break;
                case 'M':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out nOffset);
                    strAddrType = "M";
                    break;
                case 'C':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out nOffset);
                    strAddrType = "C";
                    break;
                case 'T':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out nOffset);
                    strAddrType = "T";
                    break;
                case 'D':
                    // need to pull out the DB#, the address will be DBXX DBW(B) etc..
                    int nPos = addr.IndexOf(' ');
                    // With no space, the DB number stays "0". The whole string is then parsed as
                    // the offset, and because it starts with 'D' that parse fails and gives 0.
                    if (nPos == -1)
                    {
                        strDBNumber = "0";
                    }
                    else
                    {
                        // Assumes a two-character "DB" prefix, so the DB number is the text
                        // between index 2 and the space.
                        string strDB = addr.Substring(2, nPos - 2);
                        int nDB;
                        if (int.TryParse(strDB, NumberStyles.Integer, CultureInfo.InvariantCulture, out nDB))
                        {
                            strDBNumber = nDB.ToString();
                        }
                        else
                        {
                            strDBNumber = "0";
                        }
                        addr = addr.Substring(nPos + 1);
                    }
                    int.TryParse(addr, NumberStyles.Integer, CultureInfo.InvariantCulture, out nOffset);
                    strAddrType = "DB";
                    break;
                default:
                    break;
            }

            strOffset = nOffset.ToString();
        }

        /// <summary>
        /// Builds an address string. With bAddr true the parts are separated by spaces and dots;
        /// with it false they are joined by underscores. For example,
        /// ("DB","BOOL","5","12","3",true) gives "DB5 12.3", and the same values with false give
        /// "DB5_12_3". ("M","INT","0","10","0",true) gives "M 10". The bit is appended only when
        /// dataType is exactly "BOOL".
        /// </summary>
        public static string CreateS7Address(string addrType, string dataType, string dbNum, string offset, string bit, bool bAddr)
        {
            string s7Addr = addrType;
            if (addrType == "DB")
            {
                s7Addr += dbNum;
                if (bAddr)
                    s7Addr += ' ';
                else
                    s7Addr += '_';
            }
            else
            {
                if (bAddr)
                    s7Addr += ' ';
            }
            s7Addr += offset;
            if (dataType == "BOOL")
            {
                if (bAddr)
                    s7Addr += "." + bit;
                else
                    s7Addr += "_" + bit;
            }
            return s7Addr;
        }

        /// <summary>
        /// Advances an address by increment elements. For BOOL, the increment counts bits and may
        /// carry into the byte offset. For example, starting at offset 10, bit 6, an increment of
        /// 19 gives 2 whole bytes plus 3 bits. Since 3 bits is at least the 2 bits left in the
        /// byte, the result is bit 1 and offset 11, and the 2 bytes then make offset 13 (86 + 19 =
        /// 105 = 13·8 + 1). For every other type, the offset grows by the type size times increment
        /// and the bit resets to "0".
        /// </summary>
        public static void IncrementOffset(DevInst dev, string dataType, int iStringSize, string strOffset, string strBitNum, int increment, out string offset, out string bitNum)
        {
            if (dataType == "BOOL")
            {
                int nBit = 0;
                int extBytes = increment / 8;
                int extBits = increment % 8;

                int nOffset = 0;
                int.TryParse(strOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out nOffset);
                int.TryParse(strBitNum, NumberStyles.Integer, CultureInfo.InvariantCulture, out nBit);

                int remBits = 8 - nBit;
                if (extBits >= remBits)
                {
                    nBit = extBits - remBits;
                    nOffset = nOffset + 1;
                }
                else
                {
                    nBit += extBits;
                }

                nOffset += extBytes;
                offset = nOffset.ToString();
                bitNum = nBit.ToString();
            }
            else
            {
                int iOffset = 0;
                int.TryParse(strOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out iOffset);
                iOffset += GetDataSize(dev, dataType, iStringSize) * increment;
                offset = iOffset.ToString();
                bitNum = "0";
            }
        }

        /// <summary>
        /// Returns sizes in bytes. STRING uses the size supplied by the caller. Any other name is
        /// looked up in the device's struct definitions. A name that is neither a known type nor a
        /// struct returns 0, which leaves IncrementOffset's offset unchanged.
        /// </summary>
        static int GetDataSize(DevInst dev, string dataType, int iStringSize)
        {
            switch (dataType)
            {
                case "BOOL":
                case "BYTE":
                case "CHAR":
                    return 1;

                case "DATE_TIME":
                    return 8;

                case "DINT":
                case "TIME":
                case "TIME_OF_DAY":
                case "DWORD":
                case "REAL":
                    return 4;

                case "INT":
                case "S5TIME":
                case "S5COUNT":
                case "DATE":
                case "WORD":
                    return 2;

                case "STRING":
                    return iStringSize;

                default:
                    StructDef def;
                    if (dev.StructDefs.TryGetValue(dataType, out def))
                    {
                        return def.DataSize;
                    }
                    break;
            };
            return 0;
        }

        /// <summary>
        /// Only an S7 parent changes the address; for any other parent type this does nothing.
        /// </summary>
        public override void CalculateAddress(TagInst parentTagInst, int subscript)
        {
            SiemensS7TagInst s7ParentTagInst = parentTagInst as SiemensS7TagInst;
            if (s7ParentTagInst != null)
            {
                CalculateS7Address(s7ParentTagInst, subscript);
            }
        }

        /// <summary>
        /// Derives this element's address from the parent address and an array subscript. The
        /// parent's element size is passed as the string size, and a STRUCT is sized by its struct
        /// name. For example, a parent at "DB5 100", an INT tag with no array dimensions and
        /// subscript 3 give offset 100 + 2·3 = 106, producing "DB5 106". With dimensions 2 and 3,
        /// each subscript step moves 6 elements.
        /// </summary>
        public void CalculateS7Address(SiemensS7TagInst parentTagInst, int subscript)
        {
            string addrType, dbNum, regOffset, bitNum;
            ParseS7Address(parentTagInst.Address, out addrType, out dbNum, out regOffset, out bitNum);

            //calculate local address
            int dataSize = parentTagInst.Type.ElementSize;
            int nelements = 1;
            if (Type.ArrayDims != null)
            {
                foreach (int d in Type.ArrayDims)
                {
                    nelements *= d;
                }
            }
            int total = nelements * subscript;

            IncrementOffset(Parent, (S7DataType == "STRUCT") ? Type.StructName : S7DataType, dataSize, regOffset, bitNum, total, out regOffset, out bitNum);

            //calculate the absolute address
            Address = CreateS7Address(addrType, S7DataType, dbNum, regOffset, bitNum, true);
        }

        /// <summary>
        /// Derives a struct member's address by adding the member's byte offset to the parent's
        /// offset and taking the member type's bit. For example, a parent at "DB5 100" with a BOOL
        /// member at offset 4, bit 2 gives "DB5 104.2". For types other than BOOL the bit is
        /// dropped when the address is rebuilt.
        /// </summary>
        public void CalculateS7Address(SiemensS7TagInst parentTagInst, StructMbr member)
        {
            string addrType, dbNum, regOffset, bitNum;
            ParseS7Address(parentTagInst.Address, out addrType, out dbNum, out regOffset, out bitNum);

            int offset = 0;
            int.TryParse(regOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out offset);
            offset += member.DataOffset;
            regOffset = offset.ToString();
            bitNum = member.Type.BitId.ToString();

            //calculate the absolute address
            Address = CreateS7Address(addrType, S7DataType, dbNum, regOffset, bitNum, true);
        }

        /// <summary>
        /// Rebuilds Address only when the parsed offset differs from the given offset, or, for BOOL
        /// tags only, when the bit differs from bitId. The return value reports whether Address was
        /// rewritten. For non-BOOL tags bitId is ignored, both in the comparison and in the rebuilt
        /// string.
        /// </summary>
        public override bool UpdateTagOffset(int offset, int bitId)
        {
            bool bChanged = false;
            string addrType, dbNum, regOffset, bitNum;
            ParseS7Address(Address, out addrType, out dbNum, out regOffset, out bitNum);
            int o = 0;
            int.TryParse(regOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out o);
            
            if (o != offset)
            {
                bChanged = true;
            }
            int b = 0;
            if (s7DataType == "BOOL")
            {
                int.TryParse(bitNum, NumberStyles.Integer, CultureInfo.InvariantCulture, out b);
                if (b != bitId)
                {
                    bChanged = true;
                }
            }
            if (bChanged)
            {
                Address = CreateS7Address(addrType, s7DataType, dbNum, offset.ToString(), bitId.ToString(), true);
            }
            return bChanged;
        }

        /// <summary>
        /// Always replaces Type. The S7 data type is copied only when the member is an S7 member;
        /// otherwise the current value is kept.
        /// </summary>
        public override void UpdateType(BinaryDataType type, StructMbr mbr)
        {
            Type = type;
            SiemensS7StructMbr s7Mbr = mbr as SiemensS7StructMbr;
            if (s7Mbr != null)
            {
                s7DataType = s7Mbr.S7DataType;
            }
        }

        /// <summary>
        /// Always replaces Type. The S7 data type is copied only from an S7 parent tag; otherwise
        /// the current value is kept.
        /// </summary>
        public override void UpdateType(BinaryDataType type, TagInst parentTag)
        {
            Type = type;
            SiemensS7TagInst s7Tag = parentTag as SiemensS7TagInst;
            if (s7Tag != null)
            {
                s7DataType = s7Tag.S7DataType;
            }
        }

        /// <summary>
        /// A non-S7 tag is reported as unchanged. For S7 tags the address strings are compared
        /// exactly, including case and spacing.
        /// </summary>
        public override bool IsAddressChanged(TagInst newTagInst)
        {
            SiemensS7TagInst s7Tag = newTagInst as SiemensS7TagInst;
            if (s7Tag == null)
                return false;

            return (s7Tag.Address != this.Address);
        }
    }
}
