/*
 * Models a structure member as a named, typed tag at a byte offset within its structure. It builds
 * display text for the name with array dimensions, the type and the offset, saves itself to XML
 * attributes and reads them back, and passes itself to a visitor. Setting DataOffset or calling
 * BitIdChanged raises a change notification for OffsetDisplay so anything showing the offset can
 * refresh.
 */
using System;
using System.Globalization;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    /// <summary>
    /// A member of a structure.
    /// </summary>
    public class StructMbr : YFTag
    {
        public void BitIdChanged()
        {
            OnPropertyChanged("OffsetDisplay");
        }

        public string NameDisplay
        {
            get
            {
                // With no dimensions the bare name is returned; otherwise up to three dimensions
                // are appended, so "arr" with dims {4,2} becomes "arr[4,2]", and any fourth
                // dimension is not shown.
                if (Type.ArrayDims == null || Type.ArrayDims.Length == 0)
                    return Name;
                string arrayDesc = "[" + Type.ArrayDims[0].ToString();
                if (Type.ArrayDims.Length > 1)
                {
                    arrayDesc += ("," + Type.ArrayDims[1].ToString());
                    if (Type.ArrayDims.Length > 2)
                        arrayDesc += ("," + Type.ArrayDims[2].ToString());
                }
                arrayDesc += ']';
                return Name + arrayDesc;
            }
        }

        public string TypeDisplay
        {
            get
            {
                if (Type.BaseType == ConfigBase.BaseType.STRUCT)
                    return Type.StructName;
                // Strings include their element size, e.g. STRING[20] when ElementSize is 20.
                if (Type.BaseType == ConfigBase.BaseType.STRING)
                    return Type.BaseType.ToString() + '[' + Type.ElementSize.ToString() + ']';
                return Type.BaseType.ToString();
            }
        }

        public string OffsetDisplay
        {
            get
            {
                // Bit members show byte offset and bit index, so offset 3 with BitId 5 gives
                // "3.5".
                if (Type.BaseType == ConfigBase.BaseType.BIT)
                {
                    int dataOffset = DataOffset;
                    return dataOffset.ToString() + '.' + Type.BitId.ToString();
                }
                return DataOffset.ToString();
            }
        }

        private int dataOffset;
        public int DataOffset
        {
            get { return dataOffset; }
            set
            {
                dataOffset = value;
                OnPropertyChanged("OffsetDisplay");
            }
        }

        #region IXMLExportable Members

        public StructMbr(string name, BinaryDataType type, int offset)
            : base(name, type)
        {
            dataOffset = offset;
        }

        public StructMbr(IXmlElement elem)
            : base(elem.GetAttribute("_MbrName"), elem)
        {
            // Parsed with the invariant culture, the same culture Export uses when writing, so the
            // value reads back the same under any locale.
            dataOffset = int.Parse(elem.GetAttribute("_MbrDaOfs"), CultureInfo.InvariantCulture);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("StructMbr") as IXmlElement;
            // The base tag writes its own attributes before the member name and offset are added.
            this.Export(elem);
            elem.SetAttribute("_MbrName", this.Name);
            elem.SetAttribute("_MbrDaOfs", dataOffset.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        #endregion

        public void accept(DeviceVisitor visitor)
        {
            // Calls the visitor's overload for structure members.
            visitor.visit(this);
        }
    }
}
