/*
 * Describes one static data item by name, numeric type code, value text and line, with conversion
 * to and from an XML StaticData element. The type code is one of the OCX_CIP constants.
 * StringValueToInt and IntValueToString translate between the codes and type names, and ParseValue
 * checks that the value text parses as a .NET type chosen for the code. Validation only tests
 * parsing and reports a failure through an error string rather than an exception.
 */
namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    #region Using section
    using System;
    using System.Xml.Serialization;
    using SELLELIN.Tools;
    using System.Globalization;
    #endregion Using section

    public class StaticDataInfo
    {
        #region OCXCip constants
        /// <summary>
        /// Codes stored in Type; StringValueToInt and IntValueToString map type names onto these.
        /// </summary>
        private const int OCX_CIP_BOOL = 193;
        private const int OCX_CIP_SINT = 194;
        private const int OCX_CIP_INT = 195;
        private const int OCX_CIP_DINT = 196;
        private const int OCX_CIP_LINT = 197;
        private const int OCX_CIP_USINT = 198;
        private const int OCX_CIP_UINT = 199;
        private const int OCX_CIP_UDINT = 200;
        private const int OCX_CIP_ULINT = 201;
        private const int OCX_CIP_REAL = 202;
        private const int OCX_CIP_LREAL = 203;
        private const int OCX_CIP_BYTE = 209;
        private const int OCX_CIP_WORD = 210;
        private const int OCX_CIP_DWORD = 211;
        private const int OCX_CIP_LWORD = 212;
        /// <summary>
        /// OCX_CIP_STRING82 and OCX_CIP_TAGDB_DATYPE_NORM_BITMASK have no type name in either
        /// mapping and no case in ParseValue, so ParseValue returns false for them.
        /// </summary>
        private const int OCX_CIP_STRING82 = 4046;
        private const int OCX_CIP_TAGDB_DATYPE_NORM_STRING = 0x10001;
        private const int OCX_CIP_TAGDB_DATYPE_NORM_BITMASK = 0x10002;
        #endregion OCXCip constants

        public string Name;
        public int Type;
        public string Value;
        /// <summary>
        /// Written to XML by Export.
        /// </summary>
        public int Line;

        public StaticDataInfo(string name, int type, string value, int line)
        {
            Name = name;
            Type = type;
            Value = value;
            Line = line;
        }

        /// <summary>
        /// Reads Name, Type and Value; Line is not read here and stays 0 even though Export writes
        /// it. Type must be an integer in invariant form or int.Parse throws.
        /// </summary>
        public StaticDataInfo(IXmlElement elem)
        {
            Name = elem.GetAttribute("Name");
            Type = int.Parse(elem.GetAttribute("Type"), System.Globalization.CultureInfo.InvariantCulture);
            Value = elem.GetAttribute("Value");
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("StaticData");
            elem.SetAttribute("Name", Name);
            // Invariant formatting keeps the numbers readable by the invariant parse in the
            // constructor regardless of machine culture.
            elem.SetAttribute("Type", Type.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Value", Value);
            elem.SetAttribute("Line", Line.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));

            return elem;
        }

        public bool ParseValue(int line, out string strError)
        {
            strError = "";

            switch (this.Type)
            {
                case OCX_CIP_BOOL:
                    bool boolValue;
                    // bool.TryParse accepts "True" or "False" in any letter case, with surrounding
                    // whitespace allowed.
                    if (!bool.TryParse(this.Value, out boolValue))
                    {
                        strError = "Line " + line + ": invalid BOOL value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                // BYTE accepts 0 to 255.
                case OCX_CIP_BYTE:
                    byte byteValue;
                    if (!byte.TryParse(this.Value, out byteValue))
                    {
                        strError = "Line " + line + ": invalid BYTE value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                // Each case accepts the full range of the listed .NET type, so USINT accepts 0 to
                // 65535 and SINT accepts -32768 to 32767.
                case OCX_CIP_USINT:
                    ushort usintValue;
                    if (!ushort.TryParse(this.Value, out usintValue))
                    {
                        strError = "Line " + line + ": invalid USINT value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_SINT:
                    short sintValue;
                    if (!short.TryParse(this.Value, out sintValue))
                    {
                        strError = "Line " + line + ": invalid SINT value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_WORD:
                    ushort wordValue;
                    if (!ushort.TryParse(this.Value, out wordValue))
                    {
                        strError = "Line " + line + ": invalid WORD value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_UINT:
                    uint uintValue;
                    if (!uint.TryParse(this.Value, out uintValue))
                    {
                        strError = "Line " + line + ": invalid UINT value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                // INT is checked as a 32-bit signed value, while UINT and DWORD are checked as
                // 32-bit unsigned.
                case OCX_CIP_INT:
                    int intValue;
                    if (!int.TryParse(this.Value, out intValue))
                    {
                        strError = "Line " + line + ": invalid INT value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_DWORD:
                    uint dwordValue;
                    if (!uint.TryParse(this.Value, out dwordValue))
                    {
                        strError = "Line " + line + ": invalid DWORD value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                // UDINT and DINT are checked against 64-bit ranges, the same as ULINT and LINT.
                case OCX_CIP_UDINT:
                    ulong udintValue;
                    if (!ulong.TryParse(this.Value, out udintValue))
                    {
                        strError = "Line " + line + ": invalid UDINT value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_DINT:
                    long dintValue;
                    if (!long.TryParse(this.Value, out dintValue))
                    {
                        strError = "Line " + line + ": invalid DINT value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_LWORD:
                    ulong lwordValue;
                    if (!ulong.TryParse(this.Value, out lwordValue))
                    {
                        strError = "Line " + line + ": invalid LWORD value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_ULINT:
                    ulong ulintValue;
                    if (!ulong.TryParse(this.Value, out ulintValue))
                    {
                        strError = "Line " + line + ": invalid ULINT value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_LINT:
                    long lintValue;
                    if (!long.TryParse(this.Value, out lintValue))
                    {
                        strError = "Line " + line + ": invalid LINT value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_REAL:
                    float realValue;
                    // float and double TryParse use the current culture here, so the decimal
                    // separator accepted depends on the machine's settings.
                    if (!float.TryParse(this.Value, out realValue))
                    {
                        strError = "Line " + line + ": invalid REAL value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                case OCX_CIP_LREAL:
                    double lrealValue;
                    if (!double.TryParse(this.Value, out lrealValue))
                    {
                        strError = "Line " + line + ": invalid LREAL value '" + this.Value + "'.";

                        return false;
                    }
                    break;
                // String values are accepted without any check.
                case OCX_CIP_TAGDB_DATYPE_NORM_STRING:
                    break;
                // Any code without a case, including 0 from an unknown type name, fails with
                // strError left empty.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a type name to its code with an exact, case-sensitive match; unknown names, lower
        /// case ones included, give 0, which ParseValue rejects. "REAL" gives OCX_CIP_REAL (202),
        /// and IntValueToString turns 202 back into "REAL".
        /// </summary>
        public static int StringValueToInt(string strValue)
        {
            switch (strValue)
            {
                case "BOOL":
                    return StaticDataInfo.OCX_CIP_BOOL;
                case "BYTE":
                    return StaticDataInfo.OCX_CIP_BYTE;
                case "USINT":
                    return StaticDataInfo.OCX_CIP_USINT;
                case "SINT":
                    return StaticDataInfo.OCX_CIP_SINT;
                case "WORD":
                    return StaticDataInfo.OCX_CIP_WORD;
                case "UINT":
                    return StaticDataInfo.OCX_CIP_UINT;
                case "INT":
                    return StaticDataInfo.OCX_CIP_INT;
                case "DWORD":
                    return StaticDataInfo.OCX_CIP_DWORD;
                case "UDINT":
                    return StaticDataInfo.OCX_CIP_UDINT;
                case "DINT":
                    return StaticDataInfo.OCX_CIP_DINT;
                case "LWORD":
                    return StaticDataInfo.OCX_CIP_LWORD;
                case "ULINT":
                    return StaticDataInfo.OCX_CIP_ULINT;
                case "LINT":
                    return StaticDataInfo.OCX_CIP_LINT;
                case "REAL":
                    return StaticDataInfo.OCX_CIP_REAL;
                case "LREAL":
                    return StaticDataInfo.OCX_CIP_LREAL;
                case "STRING":
                    return StaticDataInfo.OCX_CIP_TAGDB_DATYPE_NORM_STRING;
            }

            return 0;
        }

        /// <summary>
        /// Inverse of StringValueToInt for the sixteen named codes; any other value, including
        /// OCX_CIP_STRING82 and the bitmask code, gives an empty string.
        /// </summary>
        public static string IntValueToString(int iValue)
        {
            switch (iValue)
            {
                case StaticDataInfo.OCX_CIP_BOOL:
                    return "BOOL";
                case StaticDataInfo.OCX_CIP_BYTE:
                    return "BYTE";
                case StaticDataInfo.OCX_CIP_USINT:
                    return "USINT";
                case StaticDataInfo.OCX_CIP_SINT:
                    return "SINT";
                case StaticDataInfo.OCX_CIP_WORD:
                    return "WORD";
                case StaticDataInfo.OCX_CIP_UINT:
                    return "UINT";
                case StaticDataInfo.OCX_CIP_INT:
                    return "INT";
                case StaticDataInfo.OCX_CIP_DWORD:
                    return "DWORD";
                case StaticDataInfo.OCX_CIP_UDINT:
                    return "UDINT";
                case StaticDataInfo.OCX_CIP_DINT:
                    return "DINT";
                case StaticDataInfo.OCX_CIP_LWORD:
                    return "LWORD";
                case StaticDataInfo.OCX_CIP_ULINT:
                    return "ULINT";
                case StaticDataInfo.OCX_CIP_LINT:
                    return "LINT";
                case StaticDataInfo.OCX_CIP_REAL:
                    return "REAL";
                case StaticDataInfo.OCX_CIP_LREAL:
                    return "LREAL";
                case StaticDataInfo.OCX_CIP_TAGDB_DATYPE_NORM_STRING:
                    return "STRING";
            }

            return "";
        }
    }
}
