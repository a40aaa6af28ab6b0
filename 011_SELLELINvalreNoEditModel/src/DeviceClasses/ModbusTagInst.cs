/*
 * Modbus tags keep their register location as text in RegName, for example "x400010_I16_x5".
 * ParseMBAddress splits that text into register kind, data type, offset and array size, and
 * CreateMBAddress builds it back. The instance methods use that round trip to rewrite the address
 * when a tag's type changes, or when an array element is derived from a parent tag. Offsets
 * advance in register units, which depend on the data type and on the device's RegAddrType.
 */
using System;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
	public class ModbusTagInst : TagInst
	{
		#region Construction
		public ModbusTagInst(DevInst parent, string name, BinaryDataType type)
			: base(parent, name, type)
		{
		}
		public ModbusTagInst(XmlElement elem) : base(elem)
		{
		}
		#endregion

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "MBM");
			return elem;
		}

		/// <summary>
		/// Example: "x400010_I16_x5" gives "Holding Register (4)", "INT16", offset "00010" and
		/// array size "5", with the leading zeros kept. Any output not reached keeps its default of
		/// "", "", "0" or "0".
		/// </summary>
		public static void ParseMBAddress(string addr, out string strRegType, out string strType, out string strOffset, out string strArrDim)
		{
			// Address Format:
			// [First letter = 0(Coil)/1(Status Bit)/3(Input Register)/4(Holding Register)]offset[_data type: I16/U16/F32]
			strRegType = "";
			strType = "";
			strOffset = "0";
			strArrDim = "0";

            string[] parsedAddr = addr.Split('_');
			// The first segment must be "x", then the register digit, then at least one offset
			// character; anything else returns with only the defaults set.
			if (parsedAddr.Length == 0 || parsedAddr[0].Length < 3 || parsedAddr[0][0] != 'x')
				return;

			// The offset is taken before the register digit is checked, and the default branch
			// below puts it back to "0" for digits other than 0, 1, 3 and 4.
			strOffset = parsedAddr[0].Substring(2);
			switch (parsedAddr[0][1])
			{
				// Bit areas always get the type BOOL and have no type segment, so a second
				// segment, if present, is the array size: for example, "x000005_x8" is a coil at
				// offset "00005" with array size "8".
				case '0':
				case '1':
					if (parsedAddr[0][1] == '0')
						strRegType = @"Coil (0)";
					else
						strRegType = @"Status Bit (1)";
					strType = "BOOL";

					if (parsedAddr.Length > 1 && parsedAddr[1].Length > 1)
						strArrDim = parsedAddr[1].Substring(1);
					break;

				case '3':
				case '4':
					// Register areas need a type segment: without one the method returns before
					// the register kind is set. With an unknown type it returns with the kind set
					// but the type left empty.
					if (parsedAddr.Length < 2)
						return;

					if (parsedAddr[0][1] == '3')
						strRegType = @"Input Register (3)";
					else
						strRegType = @"Holding Register (4)";

					switch (parsedAddr[1])
					{
						//INT16/UINT16/INT32/UINT32/FLOAT32
						case "I16":
							strType = "INT16";
							break;
						case "U16":
							strType = "UINT16";
							break;
						case "I32":
							strType = "INT32";
							break;
						case "U32":
							strType = "UINT32";
							break;
						case "F32":
							strType = "FLOAT32";
							break;
						default:
							return;
					}

					if (parsedAddr.Length > 2 && parsedAddr[2].Length > 1)
						strArrDim = parsedAddr[2].Substring(1);
					break;

				default:
					strOffset = "0";
					break;
			}
		}

		/// <summary>
		/// When bAddr is true the result is the parseable "x" form with type and array suffixes;
		/// when it is false there is only a one-letter area prefix plus the offset. An unknown
		/// regType adds no prefix.
		/// </summary>
		public static string CreateMBAddress(string regType, string dataType, string offset, string arrDim, bool bAddr)
		{
			string mbAddr = "";
			switch (regType)
			{
				case @"Coil (0)":
					if (bAddr)
						mbAddr = "x0";
					else
						mbAddr = "C";
					break;
				case @"Status Bit (1)":
					if (bAddr)
						mbAddr = "x1";
					else
						mbAddr = "S";
					break;
				case @"Input Register (3)":
					if (bAddr)
						mbAddr = "x3";
					else
						mbAddr = "I";
					break;
				case @"Holding Register (4)":
					if (bAddr)
						mbAddr = "x4";
					else
						mbAddr = "H";
					break;
			}

			// Left-pads the offset with zeros to five characters; a longer offset makes o negative
			// and is left as is. For example, "10" becomes "00010".
			int o = 5 - offset.Length;
			while (o-- > 0)
				mbAddr = mbAddr + "0";

			mbAddr = mbAddr + offset;

			if (bAddr)
			{
				switch (dataType)
				{
					case "INT16":
						mbAddr += "_I16";
						break;
					case "UINT16":
						mbAddr += "_U16";
						break;
					case "INT32":
						mbAddr += "_I32";
						break;
					case "UINT32":
						mbAddr += "_U32";
						break;
					case "FLOAT32":
						mbAddr += "_F32";
						break;
				}

				// An array size of "0", which is the parse default, adds no suffix, so a scalar
				// address round-trips without one.
				if (!string.IsNullOrEmpty(arrDim) && arrDim != "0")
					mbAddr += "_x" + arrDim;

			}

			return mbAddr;
		}

		/// <summary>
		/// If the offset text does not parse, it counts as 0. Example: "00010", FLOAT32, increment
		/// 3 on a 16-bit device gives 10 + 2 * 3 = 16. The result is returned unpadded.
		/// </summary>
		public static string IncrementOffset(ModbusDevInst dev, string dataType, string strOffset, int increment)
		{
			int offset = 0;
			int.TryParse(strOffset, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out offset);
			offset += GetDataSize(dev, dataType) * increment;

			return offset.ToString();
		}

		private static int GetDataSize(ModbusDevInst dev, string dataType)
		{
			int dataSize = 0;
			switch (dataType)
			{
				case "BOOL":
					dataSize = 1;
					break;
				case "INT16":
				case "UINT16":
					dataSize = 1;
					break;
				case "INT32":
				case "UINT32":
				case "FLOAT32":
					dataSize = 2;
					break;
			}

			// When the device's RegAddrType is "32bit", a 32-bit value takes one register instead
			// of two. An unknown type has size 0 and leaves the offset unchanged.
			if ((dataSize == 2) && (dev.RegAddrType == "32bit"))
				dataSize = 1;

			return dataSize;
		}

		public override void CalculateAddress(TagInst parentTagInst, int subscript)
		{
			ModbusTagInst mbParent = parentTagInst as ModbusTagInst;
			if (mbParent != null)
				CalculateMBAddress(mbParent, subscript);
		}
		/// <summary>
		/// An element's offset is the parent's offset plus subscript times the element's first
		/// array dimension (or 1) times its data size. Example: parent "x400010_F32_x4", a scalar
		/// element and subscript 2 on a 16-bit device give "x400014_F32".
		/// </summary>
		public void CalculateMBAddress(ModbusTagInst parentTagInst, int subscript)
		{
			ModbusDevInst mbDev = Parent as ModbusDevInst;
			if (Parent == null)
				return;

			string reg, baseType, offset, arrDim;
			ParseMBAddress(parentTagInst.RegName, out reg, out baseType, out offset, out arrDim);

			int multDim;
			if (Type.ArrayDims != null)
			{
				multDim = Type.ArrayDims[0];
				arrDim = multDim.ToString();
			}
			else
			{
				multDim = 1;
				arrDim = "0"; ;
			}

			int multiplier = multDim * subscript;

			offset = IncrementOffset(mbDev, baseType, offset, multiplier);
			RegName = CreateMBAddress(reg, baseType, offset, arrDim, true);
		}

		/// <summary>
		/// Keeps the register kind, offset and array size, and replaces the type suffix with the
		/// new base type's text. If that text is not one of the five known type names, no type
		/// suffix is written.
		/// </summary>
		public override void UpdateType(BinaryDataType type, TagInst parentTag)
		{
			Type = type;

			string strRegType, strType, strOffset, strArrDim;
			ParseMBAddress(RegName, out strRegType, out strType, out strOffset, out strArrDim);

			RegName = CreateMBAddress(strRegType, type.BaseType.ToString(), strOffset, strArrDim, true);
		}

		public override bool IsAddressChanged(TagInst newTagInst)
		{
			ModbusTagInst newModbusTagInst = newTagInst as ModbusTagInst;
			if (newModbusTagInst == null)
				return false;

			string strNewRegType, strNewType, strNewOffset, strNewArrDim;
			ParseMBAddress(newModbusTagInst.RegName, out strNewRegType, out strNewType, out strNewOffset, out strNewArrDim);

			string strRegType, strType, strOffset, strArrDim;
			ParseMBAddress(RegName, out strRegType, out strType, out strOffset, out strArrDim);

			// Only the register kind and the offset count as an address change; a change of type
			// or array size does not. Offsets are compared as text, so "00010" and "0010" differ.
			if ((strOffset != strNewOffset) ||
				  (strRegType != strNewRegType))
				return true;
			
			return false;

		}
	}

}
