/*
 * Holds a classic S7 tag as a textual address plus data type and does the address arithmetic for
 * struct members and array elements. ParseS7Address splits an address such as "DB5 12.3" into
 * area, block, byte offset and bit. IncrementOffset, with GetDataSize, moves the offset by element
 * size, and CreateS7Address joins the parts back into text. CalculateS7Address and UpdateTagOffset
 * chain these steps to derive a child address or rewrite an offset.
 */
using System;
using System.Globalization;
using System.Xml;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class SiemensS7TagInst : TagInst
    {
        private string s7DataType; // Data type enumeration
        public string S7DataType { get => s7DataType; set => s7DataType = value; }

        /// <summary>
        /// Held as text such as "DB5 12.3", "M 4.0" or "I 7"; every calculation reparses it with
        /// ParseS7Address.
        /// </summary>
        public string Address;

        public SiemensS7TagInst(DevInst parent, string name, BinaryDataType type) :
            base(parent, name, type)
        {

        }

        public SiemensS7TagInst(XmlElement elem) :
            base(elem)
        {
            s7DataType = elem.GetAttribute("S7DaType");
            Address = elem.GetAttribute("Address");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            // The digits after the last dot are the bit: "DB5 12.3" sets BitId to 3, and a
            // non-numeric tail sets 0. Without a dot, BitId is left unchanged; this runs before
            // base.Export so the exported type carries the bit.
            int bitPos = Address.LastIndexOf('.');
            if (bitPos != -1)
            {
                int.TryParse(Address.Substring(bitPos+1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int b);
                Type.BitId = b;
            }

            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SiemensS7");
            elem.SetAttribute("S7DaType", s7DataType);
            elem.SetAttribute("Address", Address);
            return elem;
        }

        /// <summary>
        /// Always sets all four outputs, defaulting to "" for the area and "0" for block, offset
        /// and bit. For "DB5 12.3", the text after the last dot gives bit "3", leaving "DB5 12".
        /// The text between "DB" and the space gives block "5", and the rest gives offset "12".
        /// </summary>
        public static void ParseS7Address(string addr, out string strAddrType, out string strDBNumber, out string strOffset, out string strBitNumber)
        {
            strAddrType = "";
            strDBNumber = "0";
            strOffset = "0";
            int idx = addr.LastIndexOf('.');
            if (idx != -1)
            {
                idx++;
                int bitNum;
                if (int.TryParse(addr.Substring(idx, addr.Length - idx), NumberStyles.Integer, CultureInfo.InvariantCulture, out bitNum))
                {
                    strBitNumber = bitNum.ToString();
                }
                else
                {
                    strBitNumber = "0";
                }
                addr = addr.Substring(0, idx - 1);
            }
            else
            {
                strBitNumber = "0";
            }

            if (addr.Length == 0)
            {
                return;
            }

            // strip the addr type and offset
            int offs = 0; // there can be an address without offset
            switch (addr[0])
            {
                case 'I':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out offs);
                    strAddrType = "I";
                    break;
                case 'Q':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out offs);
                    strAddrType = "Q";
                    break;
                case 'P':
                    int.TryParse(addr.Substring(Math.Min(3, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out offs);
                    // Periphery areas use two letters plus a separator: "PQ 10" gives PQ and
                    // offset 10, and anything else starting with P is taken as PI.
                    strAddrType = (addr.Length > 1 && addr[1] == 'Q') ? "PQ" : "PI";
                    break;
                case 'M':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out offs);
                    strAddrType = "M";
                    break;
                case 'T':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out offs);
                    strAddrType = "T";
                    break;
                case 'C':
                    int.TryParse(addr.Substring(Math.Min(2, addr.Length)), NumberStyles.Integer, CultureInfo.InvariantCulture, out offs);
                    strAddrType = "C";
                    break;
                case 'D':
                    // The space separates the block number from the offset. Without a space, the
                    // block is "0" and the whole text is parsed as the offset.
                    idx = addr.IndexOf(' ');
                    if (idx != -1)
                    {
                        int dbNum;
                        if (int.TryParse(addr.Substring(2, idx - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out dbNum))
                        {
                            strDBNumber = dbNum.ToString();
                        }
                        else
                        {
                            strDBNumber = "0";
                        }
                        addr = addr.Substring(idx + 1);
                    }
                    else // not likely...
                    {
                        strDBNumber = "0";
                    }
                    int.TryParse(addr, NumberStyles.Integer, CultureInfo.InvariantCulture, out offs);
                    strAddrType = "DB";
                    break;
            }
            strOffset = offs.ToString();
        }

        /// <summary>
        /// With bAddr true this reverses ParseS7Address: "DB", "5", "12", "3" with type BOOL give
        /// "DB5 12.3". With bAddr false, underscores replace the space and dot ("DB5_12_3"), and
        /// non-DB areas get no separator ("M4"). The bit is appended only for BOOL.
        /// </summary>
        public static string CreateS7Address(string addrType, string dataType, string dbNum, string offset, string bit, bool bAddr)
        {
            string addr = addrType;
            if (addrType == "DB")
            {
                addr += dbNum;
                if (bAddr)
                {
                    addr += " ";
                }
                else
                {
                    addr += "_";
                }
            }
            else if (bAddr)
            {
                addr += " ";
            }
            addr += offset;
            if (dataType == "BOOL")
            {
                if (bAddr)
                {
                    addr += ("." + bit);
                }
                else
                {
                    addr += ("_" + bit);
                }
            }
            return addr;
        }

        // input offset and bitNum, output new offset and bitNum
        public static void IncrementOffset(DevInst dev, string dataType, int iStringSize, string strOffset, string strBitNum, int increment, out string offset, out string bitNum)
        {
            // BOOL special handling
            if (dataType == "BOOL")
            {
                int bNum = 0;
                int offs;
                // For BOOL, the increment counts bits: increment/8 adds whole bytes, and
                // increment%8 advances the bit with a carry. Example: offset 3, bit 6 and
                // increment 11 give 1 byte and 3 bits. Since 6+3 reaches 8, the bit becomes 1 and
                // the offset 4; adding the byte gives offset 5, bit 1 (bit 30 plus 11 is bit 41).
                int deltaArrayBitId = increment / 8;
                int deltaArrayOffs = increment % 8;
                offs = 0;
                int.TryParse(strOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out offs);
                int.TryParse(strBitNum, NumberStyles.Integer, CultureInfo.InvariantCulture, out bNum);
                int diff = 8 - bNum;
                if (deltaArrayOffs >= diff)
                {
                    bNum = deltaArrayOffs - diff;
                    offs++;
                }
                else
                {
                    bNum += deltaArrayOffs;
                }
                offs += deltaArrayBitId;
                offset = offs.ToString();
                bitNum = bNum.ToString(); ;
                return;
            }

            // Other types advance by whole elements: GetDataSize times the increment, with the bit
            // reset to "0". For example, INT at offset 10 with increment 3 gives 16; a type of
            // size 0 leaves the offset unchanged.
            int offset0 = 0;
            int.TryParse(strOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out offset0);
            offset0 += GetDataSize(dev, dataType, iStringSize) * increment;
            offset = offset0.ToString();
            bitNum = "0";
        }

        /// <summary>
        /// Returns the byte size of each fixed S7 type. STRING uses the caller's size, and any
        /// other name is looked up in dev.StructDefs, giving its DataSize or 0 if the name is
        /// absent.
        /// </summary>
        private static int GetDataSize(DevInst dev, string dataType, int iStringSize)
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
                case "REAL":
                case "TIME_OF_DAY":
                case "DWORD":
                    return 4;
                case "DATE":
                case "WORD":
                case "INT":
                case "S5TIME":
                case "S5COUNT":
                    return 2;
                case "STRING":
                    return iStringSize;
                default:
                    StructDef structDef;
                    if (dev.StructDefs.TryGetValue(dataType, out structDef))
                    {
                        return structDef.DataSize;
                    }
                    else
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Adjust the Address for Structs or Arrays
        /// </summary>
        /// <param name="parentTagInst"></param>
        /// <param name="subscript"></param>
        public override void CalculateAddress(TagInst parentTagInst, int subscript)
        {
            SiemensS7TagInst parent = parentTagInst as SiemensS7TagInst;
            if (parent != null)
            {
                CalculateS7Address(parent, subscript);
            }
        }

        /// <summary>
        /// Moves the parent's address by subscript elements. ndx is the product of this tag's own
        /// ArrayDims, so an element that is itself an array of 4 makes subscript 2 skip 8 elements.
        /// The parent's ElementSize serves as the STRING size.
        /// </summary>
        public void CalculateS7Address(SiemensS7TagInst parentTagInst, int subscript)
        {
            string addrType;
            string dbNum;
            string offset;
            string bitNum;
            ParseS7Address(parentTagInst.Address, out addrType, out dbNum, out offset, out bitNum);

            // currently we're not allowing arrays of UDTs, but keep this here for possible future expansion
            string typeName;
            if (this.S7DataType == "STRUCT")
            {
                typeName = this.Type.StructName;
            }
            else
            {
                typeName = this.S7DataType;
            }
            // calculate the new offset for the struct member or array element of this TagInst
            int ndx = 1;
            if (this.Type.ArrayDims != null)
            {
                foreach (int adim in this.Type.ArrayDims)
                {
                    ndx *= adim;
                }
            }
            int totalIncrement = ndx * subscript;
            IncrementOffset(this.Parent, typeName, parentTagInst.Type.ElementSize, offset, bitNum, totalIncrement, out offset, out bitNum);

            this.Address = CreateS7Address(addrType, S7DataType, dbNum, offset, bitNum, true);
        }

        /// <summary>
        /// Adds member.DataOffset to the parent's byte offset and takes the member's BitId as the
        /// bit. For example, parent "DB2 4" with DataOffset 6 gives "DB2 10"; the area and block
        /// stay the parent's.
        /// </summary>
        public void CalculateS7Address(SiemensS7TagInst parentTagInst, StructMbr member)
        {
            string addrType;
            string dbNum;
            string offset;
            string bitNum;
            ParseS7Address(parentTagInst.Address, out addrType, out dbNum, out offset, out bitNum);

            int tOffset = 0;
            int.TryParse(offset, NumberStyles.Integer, CultureInfo.InvariantCulture, out tOffset);
            tOffset += member.DataOffset;
            offset = tOffset.ToString();
            bitNum = member.Type.BitId.ToString();

            this.Address = CreateS7Address(addrType, S7DataType, dbNum, offset, bitNum, true);
            return;
        }

        /// <summary>
        /// Get tags use the data index, instead of offset, as the address. Updating the data index of a
        /// tag leverages that logic to avoid resolved address mismatches.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="bitId"></param>
        /// <returns></returns>
        public override bool UpdateTagOffset(int offset, int bitId)
        {
            // Reports a change and rewrites Address when the parsed byte offset differs, or, for
            // BOOL tags, when the bit also differs. For other types bitId has no effect, since
            // CreateS7Address appends a bit only for BOOL.
            bool bChanged = false;
            string addrType;
            string dbNum;
            string offset2;
            string bitNum;

            ParseS7Address(this.Address, out addrType, out dbNum, out offset2, out bitNum);
            int.TryParse(offset2, NumberStyles.Integer, CultureInfo.InvariantCulture, out int t1Off);

            if (t1Off != offset)
            {
                bChanged = true;
            }

            if (s7DataType == "BOOL")
            {
                int.TryParse(bitNum, NumberStyles.Integer, CultureInfo.InvariantCulture, out int t1BitId);
                if (t1BitId != bitId)
                {
                    bChanged = true;
                }
            }

            if (bChanged)
            {
                this.Address = CreateS7Address(addrType, s7DataType, dbNum, offset.ToString(), bitId.ToString(), true);
            }
            return bChanged;
        }

        public override void UpdateType(BinaryDataType type, StructMbr mbr)
        {
            this.Type = type;
            SiemensS7StructMbr s7mbr = mbr as SiemensS7StructMbr;
            if (s7mbr != null)
            {
                this.s7DataType = s7mbr.S7DataType;
            }
        }
        public override void UpdateType(BinaryDataType type, TagInst parentTag)
        {
            this.Type = type;
            SiemensS7TagInst s7ParentTag = parentTag as SiemensS7TagInst;
            if (s7ParentTag != null)
            {
                this.s7DataType = s7ParentTag.S7DataType;
            }
        }

        public override bool IsAddressChanged(TagInst newTagInst)
        {
            // A tag of another class never counts as changed; otherwise the texts are compared
            // exactly, so "DB5 12" and "DB5_12" differ.
            SiemensS7TagInst newS7TagInst = newTagInst as SiemensS7TagInst;
            if (newS7TagInst == null)
                return false;

            return newS7TagInst.Address != this.Address;
        }
    }
}
