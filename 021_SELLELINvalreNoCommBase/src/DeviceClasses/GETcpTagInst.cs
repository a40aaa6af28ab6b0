using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    /// <summary>
    /// This class is supposed to represent a single tag (think variable)
    /// for the GE OEM EtherNet/IP device.
    /// </summary>
    public class GETcpTagInst : SELLELIN.valreNo.CommBase.DeviceModel.TagInst
    {
        private string address;
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public GETcpTagInst(SELLELIN.valreNo.CommBase.DeviceModel.DevInst parent, string name, SELLELIN.valreNo.CommBase.DeviceModel.BinaryDataType type) : base(parent, name, type) {}

        public GETcpTagInst(IXmlElement elem) : base(elem)
        {
            address = elem.GetAttribute("Address");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GETCP");
            // Address sits on the same element as the TagInst attributes, and the Type attribute
            // marks the subclass.
            elem.SetAttribute("Address", address);
            return elem;
        }

        public static void ParseGEAddress( string addr, out string strRegType, out string strRegNum)
        {
            // Expects "<type> <number>" with a space and no leading '%'; with no space,
            // Substring(0, -1) throws.
            int endRegTypeIndex = addr.IndexOf(' ');

            // '%' is added here and removed again in CreateGEAddress, so "R 10" becomes "%R" and
            // "10" and back.
            strRegType = '%' + addr.Substring(0, endRegTypeIndex);
            strRegNum = addr.Substring(endRegTypeIndex + 1);
        }

        public static string CreateGEAddress( string regType, string registerNumber )
        {
            string fullAddress = regType.Substring(1) + ' ' + registerNumber;
            return fullAddress;
        }
        public override void CalculateAddress(SELLELIN.valreNo.CommBase.DeviceModel.TagInst parentTagInst, int subscript )
        {
            // Does nothing unless the parent is also a GE tag.
            GETcpTagInst parent = parentTagInst as GETcpTagInst;
            
            if ( parent != null )
            {
                CalculateGEAddress(parent, subscript );
            }

        }

            /// <summary>
            /// For GE OEM EtherNet/IP, calculates the address of an array element
            /// from the address of the array container tag.
            /// Word registers advance by half the element size per subscript,
            /// all other registers by eight times the element size.
            /// </summary>
            /// <param name="parentTagInst"></param>
            /// <param name="subscript"></param>
        public void CalculateGEAddress(GETcpTagInst parentTagInst, int subscript)
        {
            // parentTagInst is the tag instance of an array container
            // Example %I0010, Array[4], Type Name INT
            string strParentRegType;
            string strParentRegNum;

            ParseGEAddress(parentTagInst.Address, out strParentRegType, out strParentRegNum);

            int parentRegNum = int.Parse(strParentRegNum);

            bool isWord = IsWORDRegister(strParentRegType);

            if (isWord)
            {
                // Example: an INT element of 2 bytes at %R 10 with subscript 3 gives R 13. Integer
                // division makes odd byte sizes truncate.
                parentRegNum += subscript * Type.ElementSize / 2;
            }
            else
            {
                // Bit addressing: a 2-byte element with subscript 3 advances 48 bits.
                parentRegNum += subscript * Type.ElementSize * 8;
            }

            Address = CreateGEAddress(strParentRegType, parentRegNum.ToString());
        }

        public override bool IsAddressChanged(SELLELIN.valreNo.CommBase.DeviceModel.TagInst newTagInst)
        {
            GETcpTagInst newGETagInst = newTagInst as GETcpTagInst;

            if (newGETagInst == null)
            {
                // A tag of another kind is reported as unchanged, not changed.
                return false;
            }
            
            string newRegType;
            string newRegNum;

            GETcpTagInst.ParseGEAddress(newGETagInst.Address, out newRegType, out newRegNum);


            string oldRegType;
            string oldRegNum;

            GETcpTagInst.ParseGEAddress(this.Address, out oldRegType, out oldRegNum);

            // The number is compared as text, so "010" and "10" count as different addresses.
            if ( (newRegType != oldRegType) || (newRegNum != oldRegNum) )
            {
                return true;
            }
            return false;
        }

        public static bool IsWORDRegister(string strRegType)
        {
            switch (strRegType)
            {
                case "%I":
                case "%Q":
                case "%M":
                case "%T":
                case "%SA":
                case "%SB":
                case "%SC":
                case "%S":
                case "%G":
                    return false;
                case "%R":
                case "%AI":
                case "%AQ":
                    return true;
            }

            // The list is matched exactly and case-sensitively, '%' included.
            return false;        // It's not a word (it's either bit or byte based, which are different)
        }
    }
}
