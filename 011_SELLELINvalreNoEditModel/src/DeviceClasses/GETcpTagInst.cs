/*
 * Holds a GE TCP tag and its register address, stored as a register type and number separated by
 * one space. ParseGEAddress and CreateGEAddress convert between that stored form and a type with a
 * leading %, and CalculateGEAddress uses them to offset an array element's address from its
 * parent's.
 */
using System.Xml;

using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class GETcpTagInst : TagInst
    {
        #region Variables
        private string address;
        #endregion

        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public GETcpTagInst(DevInst parent, string name, BinaryDataType type)
            : base(parent, name, type)
        {
        }

        public GETcpTagInst(XmlElement elem) : base(elem)
        {
            address = elem.GetAttribute("Address");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GETCP");
            elem.SetAttribute("Address", address);
            return elem;
        }

        /// <summary>
        /// Splits at the first space and adds a leading %: "R 100" gives "%R" and "100". addr must
        /// contain a space; otherwise IndexOf returns -1 and Substring throws.
        /// </summary>
        public static void ParseGEAddress(string addr, out string strRegType, out string strRegNum)
        {
            int indexSpace = addr.IndexOf(' ');
            strRegType = '%' + addr.Substring(0, indexSpace);
            strRegNum = addr.Substring(indexSpace + 1);
        }

        /// <summary>
        /// Inverse of ParseGEAddress: drops the first character of regType, so "%R" and "106" give
        /// "R 106".
        /// </summary>
        public static string CreateGEAddress(string regType, string registerNumber)
        {
            return regType.Substring(1) + " " + registerNumber;
        }

        public override void CalculateAddress(TagInst parentTagInst, int subscript)
        {
            GETcpTagInst gePark = parentTagInst as GETcpTagInst;
            if (gePark != null)
            {
                CalculateGEAddress(gePark, subscript);
            }
        }

        public void CalculateGEAddress(GETcpTagInst parentTagInst, int subscript)
        {
            string regType, regNum;
            ParseGEAddress(parentTagInst.Address, out regType, out regNum);
            int registerNumber = int.Parse(regNum);

            // Word registers advance by subscript*ElementSize/2 in integer arithmetic, others by
            // subscript*ElementSize*8. With parent "R 100", ElementSize 4 and subscript 3 the
            // result is 100+12/2, "R 106"; with "I 1", ElementSize 2 and subscript 3 it is 1+48,
            // "I 49".
            if (IsWORDRegister(regType))
            {
                registerNumber += subscript * Type.ElementSize / 2;
            }
            else
            {
                registerNumber += subscript * Type.ElementSize * 8;
            }
            Address = CreateGEAddress(regType, registerNumber.ToString());
        }

        /// <summary>
        /// Compares the parsed type and number as strings, so "R 100" and "R 0100" count as
        /// different; a tag of another class is reported as unchanged.
        /// </summary>
        public override bool IsAddressChanged(TagInst newTagInst)
        {
            GETcpTagInst gePark = newTagInst as GETcpTagInst;
            if (gePark == null)
            {
                return false;
            }

            string oldRegType, oldRegNum;
            ParseGEAddress(gePark.Address, out oldRegType, out oldRegNum);

            string regType, regNum;
            ParseGEAddress(Address, out regType, out regNum);

            if (oldRegType != regType || oldRegNum != regNum)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only %R, %AI and %AQ are treated as word registers; every other type, including an
        /// unknown one, is not.
        /// </summary>
        public static bool IsWORDRegister(string strRegType)
        {
            switch (strRegType)
            {
                case "%R":
                case "%AI":
                case "%AQ":
                    return true;
                default:
                    break;
            }
            return false;
        }
    }
}
