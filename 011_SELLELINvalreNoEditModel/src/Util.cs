using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// Result of checking whether values of one data type can be converted to another.
    /// </summary>
    public enum ConversionType
    {
        Valid = 0,
        Illegal
    }

    /// <summary>
    /// Helpers of the edit model: paths of the program's files, tag/device path matching and
    /// renaming, value conversion between data types, binary/log encodings, XML signing and
    /// encryption of licence files. Byte and stream primitives are those of SELLELIN.ByteUtility.
    /// </summary>
    public static class Util
    {
        private static readonly log4net.ILog systemLog = log4net.LogManager.GetLogger("SystemLog");

        /// <summary>
        /// Product codes of the appliance models (which driver sets a configuration holds).
        /// </summary>
        public enum _tMgrProdCode
        {
            InRack_1756_Linux,
            InRack_1756_Win10,
            Standalone_1769_Win10,
            Standalone_AdvantechARK_Linux
        }

        /// <summary>
        /// What the appliance lets the mass-update tool change (SystemLimits.MassUpdateable).
        /// </summary>
        public enum eMassUpdate
        {
            NO = 0,
            Configuration,
            License,
            tManage
        }

        /// <summary>
        /// The product the configuration is loaded for.
        /// </summary>
        public static _tMgrProdCode TmgrProductCode { get; set; } = _tMgrProdCode.InRack_1756_Linux;

        #region Files and paths

        /// <summary>
        /// Path of a file or folder in the program's folder.
        /// </summary>
        public static string MakePath(string relativePath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
        }

        /// <summary>
        /// True when the name, taken as MakePath takes it, names something inside the program's
        /// folder (not the folder itself); an empty name names nothing and passes.
        /// </summary>
        public static bool IsInsideAppFolder(string relativePath)
        {
            if (String.IsNullOrEmpty(relativePath)) return true;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string path = Path.GetFullPath(MakePath(relativePath));
            return path.Length > folder.Length && path.StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Display name of a (rolled) log file: "SystemLog.log.2020-01-31" becomes
        /// "SystemLog_2020-01-31.log"; other names keep their file name.
        /// </summary>
        public static string ChangeLogFilenameFormat(string filename)
        {
            string name = Path.GetFileName(filename);
            string[] parts = name.Split('.');
            if (parts.Length >= 3)
            {
                string suffix = parts[parts.Length - 1];
                string ext = parts[parts.Length - 2];
                string baseName = string.Join(".", parts, 0, parts.Length - 2);
                return baseName + "_" + suffix + "." + ext;
            }
            return name;
        }

        public static void LogInfo(string message)
        {
            systemLog.Info(message);
        }

        #endregion

        #region Tag and device paths

        /// <summary>
        /// Splits a tag path ("Dev\Tag.Mbr[1]" or "\Drv\Dev\Tag") into its device part and the
        /// tag part after the last backslash.
        /// </summary>
        private static bool SplitTagPath(string path, out string devPart, out string tagPart)
        {
            int idx = path.LastIndexOf('\\');
            if (idx < 0)
            {
                devPart = null;
                tagPart = path;
                return false;
            }
            devPart = path.Substring(0, idx);
            tagPart = path.Substring(idx + 1);
            return true;
        }

        /// <summary>
        /// True when path names a tag of the device: the device part of path is devName, or ends
        /// with "\" + devName.
        /// </summary>
        public static bool PathContainsDeviceName(string devName, string path)
        {
            string devPart, tagPart;
            if (string.IsNullOrEmpty(path) || !SplitTagPath(path, out devPart, out tagPart))
                return false;
            return DevicePartMatches(devPart, devName);
        }

        private static bool DevicePartMatches(string devPart, string devName)
        {
            return devPart == devName || devPart.EndsWith("\\" + devName, StringComparison.Ordinal)
                || devName.EndsWith("\\" + devPart, StringComparison.Ordinal);
        }

        /// <summary>
        /// Renames the device in a tag path; false (newPath = path) when the path does not name the
        /// device.
        /// </summary>
        public static bool ChangePathDeviceName(string oldDevName, string newDevName, string path, out string newPath)
        {
            newPath = path;
            string devPart, tagPart;
            if (string.IsNullOrEmpty(path) || !SplitTagPath(path, out devPart, out tagPart))
                return false;
            if (!DevicePartMatches(devPart, oldDevName))
                return false;

            string oldLast = LastSegment(oldDevName);
            string newLast = LastSegment(newDevName);
            newPath = devPart.Substring(0, devPart.Length - oldLast.Length) + newLast + "\\" + tagPart;
            return newPath != path;
        }

        private static string LastSegment(string path)
        {
            int idx = path.LastIndexOf('\\');
            return idx < 0 ? path : path.Substring(idx + 1);
        }

        /// <summary>
        /// Length of the tagPath prefix that name refers to, or -1. A reference to a member or
        /// element ("Tag.Mbr", "Tag[2]") counts unless exactMatch; short and full device paths
        /// compare by their last device segment.
        /// </summary>
        private static int MatchTagPrefix(string tagPath, string name, bool exactMatch, bool allowArray, bool allowStruct)
        {
            string tagDev, tagName, nameDev, nameTag;
            bool tagHasDev = SplitTagPath(tagPath, out tagDev, out tagName);
            bool nameHasDev = SplitTagPath(name, out nameDev, out nameTag);
            if (tagHasDev != nameHasDev)
                return -1;
            if (tagHasDev && LastSegment(tagDev) != LastSegment(nameDev))
                return -1;
            if (!nameTag.StartsWith(tagName, StringComparison.Ordinal))
                return -1;

            int prefixLen = name.Length - nameTag.Length + tagName.Length;
            if (nameTag.Length == tagName.Length)
                return prefixLen;
            if (exactMatch)
                return -1;
            char next = nameTag[tagName.Length];
            if ((next == '.' && allowStruct) || (next == '[' && allowArray))
                return prefixLen;
            return -1;
        }

        /// <summary>
        /// True when name refers to the tag (or, unless exactMatch, one of its members/elements).
        /// </summary>
        public static bool PathContainsTagName(string tagPath, string name, bool exactMatch)
        {
            if (string.IsNullOrEmpty(tagPath) || string.IsNullOrEmpty(name))
                return false;
            return MatchTagPrefix(tagPath, name, exactMatch, true, true) >= 0;
        }

        /// <summary>
        /// Renames a tag in name: the tag itself, its elements when isArray and its members when
        /// isStruct.
        /// </summary>
        public static bool ChangePathTagName(string oldTagPath, string newTagPath, bool isArray, bool isStruct, string name, out string newName)
        {
            newName = name;
            if (string.IsNullOrEmpty(oldTagPath) || string.IsNullOrEmpty(name))
                return false;
            int prefixLen = MatchTagPrefix(oldTagPath, name, false, isArray, isStruct);
            if (prefixLen < 0)
                return false;

            string nameDev, nameTag, newDev, newTag;
            bool nameHasDev = SplitTagPath(name, out nameDev, out nameTag);
            SplitTagPath(newTagPath, out newDev, out newTag);
            string head = nameHasDev ? name.Substring(0, name.Length - nameTag.Length) : "";
            newName = head + newTag + name.Substring(prefixLen);
            return newName != name;
        }

        #endregion

        #region Passwords

        /// <summary>
        /// Passwords are kept in the XML files Base64-encoded (UTF-8), not in clear text.
        /// </summary>
        public static string PasswordToBase64(string password)
        {
            if (string.IsNullOrEmpty(password))
                return "";
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
        }

        public static string PasswordFromBase64(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
                return "";
            return Encoding.UTF8.GetString(System.Convert.FromBase64String(encoded));
        }

        #endregion

        #region Data types and conversion

        /// <summary>
        /// Reads the _xDim/_yDim/_zDim attributes that DataType.SetAttributes writes; null when the
        /// type is not an array.
        /// </summary>
        public static int[] GetArrayDims(XmlElement elem)
        {
            List<int> dims = new List<int>();
            foreach (string attr in new string[] { "_xDim", "_yDim", "_zDim" })
            {
                string value = elem.GetAttribute(attr);
                if (string.IsNullOrEmpty(value))
                    break;
                dims.Add(int.Parse(value, CultureInfo.InvariantCulture));
            }
            return dims.Count == 0 ? null : dims.ToArray();
        }

        /// <summary>
        /// Reads a constant of a map or trigger: 'text' (only when allowString) is a STRING, true/false
        /// a BOOL, an integer an INT32 (INT64 when larger), a decimal number a FLOAT64. Throws
        /// FormatException for anything else.
        /// </summary>
        public static object checkConst(string constStr, bool allowString, out DataType type)
        {
            return checkConst(ref constStr, allowString, out type);
        }

        /// <summary>
        /// As checkConst; a quoted string comes back in constStr without its quotes.
        /// </summary>
        public static object checkConst(ref string constStr, bool allowString, out DataType type)
        {
            if (constStr == null)
                throw new FormatException("No constant given");
            string s = constStr.Trim();

            if (s.Length >= 2 && ((s[0] == '\'' && s[s.Length - 1] == '\'') || (s[0] == '"' && s[s.Length - 1] == '"')))
            {
                if (!allowString)
                    throw new FormatException("String constant " + constStr + " is not allowed here");
                constStr = s.Substring(1, s.Length - 2);
                type = DataType.STRING;
                return constStr;
            }

            bool b;
            if (bool.TryParse(s, out b))
            {
                type = DataType.BOOL;
                return b;
            }

            int i;
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                type = DataType.INT32;
                return i;
            }

            long l;
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
            {
                type = DataType.INT64;
                return l;
            }

            double d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                type = DataType.FLOAT64;
                return d;
            }

            throw new FormatException(constStr + " is not a valid constant");
        }

        private static bool IsNumeric(Config.BaseType t)
        {
            switch (t)
            {
                case Config.BaseType.INT8:
                case Config.BaseType.INT16:
                case Config.BaseType.INT32:
                case Config.BaseType.INT64:
                case Config.BaseType.UINT8:
                case Config.BaseType.UINT16:
                case Config.BaseType.UINT32:
                case Config.BaseType.UINT64:
                case Config.BaseType.FLOAT32:
                case Config.BaseType.FLOAT64:
                case Config.BaseType.DECIMAL:
                case Config.BaseType.ANY_NUM:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsText(Config.BaseType t)
        {
            switch (t)
            {
                case Config.BaseType.STRING:
                case Config.BaseType.WSTRING:
                case Config.BaseType.XML:
                case Config.BaseType.XMLFRAGMENT:
                case Config.BaseType.JSON:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsScalarValue(Config.BaseType t)
        {
            return IsNumeric(t) || t == Config.BaseType.BOOL || t == Config.BaseType.BIT
                || t == Config.BaseType.CHAR || t == Config.BaseType.WCHAR;
        }

        /// <summary>
        /// Whether values of type from can be mapped to type to; reason says why not.
        /// </summary>
        public static ConversionType CanConvert(DataType from, DataType to, out string reason)
        {
            reason = null;
            if (from == null || to == null)
            {
                reason = "Missing data type";
                return ConversionType.Illegal;
            }
            if ((from.ArrayDims == null) != (to.ArrayDims == null))
            {
                reason = "Cannot convert between an array and a single value";
                return ConversionType.Illegal;
            }

            Config.BaseType f = from.BaseType;
            Config.BaseType t = to.BaseType;
            if (f == Config.BaseType.INCOMPATIBLE_TYPE || t == Config.BaseType.INCOMPATIBLE_TYPE)
            {
                reason = "Incompatible data type";
                return ConversionType.Illegal;
            }
            if (f == t)
            {
                if (f == Config.BaseType.STRUCT && from.StructName != to.StructName)
                {
                    reason = "Cannot convert structure " + from.StructName + " to " + to.StructName;
                    return ConversionType.Illegal;
                }
                return ConversionType.Valid;
            }
            if (IsText(t))
                return f == Config.BaseType.STRUCT || f == Config.BaseType.REFCURSOR ? Illegal(f, t, out reason) : ConversionType.Valid;
            if (IsText(f))
                return IsScalarValue(t) || t == Config.BaseType.DATETIME || t == Config.BaseType.BLOB ? ConversionType.Valid : Illegal(f, t, out reason);
            if (IsScalarValue(f) && IsScalarValue(t))
                return ConversionType.Valid;
            if (f == Config.BaseType.BLOB && (t == Config.BaseType.UINT8 || t == Config.BaseType.INT8))
                return ConversionType.Valid;
            return Illegal(f, t, out reason);
        }

        private static ConversionType Illegal(Config.BaseType f, Config.BaseType t, out string reason)
        {
            reason = "Cannot convert " + Config.BaseTypeToString(f) + " to " + Config.BaseTypeToString(t);
            return ConversionType.Illegal;
        }

        /// <summary>
        /// Converts a value (a single value, or a list for an array type) of type from to type to.
        /// </summary>
        public static object Convert(object val, DataType from, DataType to)
        {
            if (val == null || to == null)
                return val;
            IList list = val as IList;
            if (list != null && !(val is byte[]) && to.ArrayDims != null)
            {
                List<object> result = new List<object>(list.Count);
                foreach (object item in list)
                    result.Add(ConvertScalar(item, from, to));
                return result;
            }
            return ConvertScalar(val, from, to);
        }

        /// <summary>
        /// Converts one value to the base type of to (strings are parsed with the invariant culture).
        /// </summary>
        public static object ConvertScalar(object val, DataType from, DataType to)
        {
            if (val == null)
                return null;
            CultureInfo inv = CultureInfo.InvariantCulture;
            string s = val as string;
            switch (to.BaseType)
            {
                case Config.BaseType.BOOL:
                case Config.BaseType.BIT:
                    if (s != null)
                    {
                        bool b;
                        if (bool.TryParse(s.Trim(), out b))
                            return b;
                        return System.Convert.ToDouble(s, inv) != 0;
                    }
                    return System.Convert.ToBoolean(val, inv);
                case Config.BaseType.INT8:
                    return System.Convert.ToSByte(val, inv);
                case Config.BaseType.INT16:
                    return System.Convert.ToInt16(val, inv);
                case Config.BaseType.INT32:
                    return System.Convert.ToInt32(val, inv);
                case Config.BaseType.INT64:
                    return System.Convert.ToInt64(val, inv);
                case Config.BaseType.UINT8:
                    return System.Convert.ToByte(val, inv);
                case Config.BaseType.UINT16:
                    return System.Convert.ToUInt16(val, inv);
                case Config.BaseType.UINT32:
                    return System.Convert.ToUInt32(val, inv);
                case Config.BaseType.UINT64:
                    return System.Convert.ToUInt64(val, inv);
                case Config.BaseType.FLOAT32:
                    return System.Convert.ToSingle(val, inv);
                case Config.BaseType.FLOAT64:
                case Config.BaseType.ANY_NUM:
                    return System.Convert.ToDouble(val, inv);
                case Config.BaseType.DECIMAL:
                    return System.Convert.ToDecimal(val, inv);
                case Config.BaseType.CHAR:
                case Config.BaseType.WCHAR:
                    if (s != null)
                        return s.Length > 0 ? s[0] : '\0';
                    return System.Convert.ToChar(val, inv);
                case Config.BaseType.DATETIME:
                    if (s != null)
                        return DateTime.Parse(s, inv);
                    return System.Convert.ToDateTime(val, inv);
                case Config.BaseType.STRING:
                case Config.BaseType.WSTRING:
                case Config.BaseType.XML:
                case Config.BaseType.XMLFRAGMENT:
                case Config.BaseType.JSON:
                    return ConvertToString(val);
                case Config.BaseType.BLOB:
                    if (s != null)
                        return Encoding.ASCII.GetBytes(s);
                    return val;
                default:
                    return val;
            }
        }

        /// <summary>
        /// Text form of a value: invariant culture, lists as comma-separated items, bytes as hex.
        /// </summary>
        public static string ConvertToString(object val)
        {
            if (val == null)
                return "";
            if (val is string)
                return (string)val;
            if (val is byte[])
                return BytesToLogString((byte[])val, int.MaxValue);
            if (val is DateTime)
                return ((DateTime)val).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (val is bool)
                return ((bool)val) ? "True" : "False";
            IList list = val as IList;
            if (list != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (object item in list)
                {
                    if (sb.Length > 0)
                        sb.Append(',');
                    sb.Append(ConvertToString(item));
                }
                return sb.ToString();
            }
            IFormattable f = val as IFormattable;
            if (f != null)
                return f.ToString(null, CultureInfo.InvariantCulture);
            return val.ToString();
        }

        /// <summary>
        /// Text form of a value with a .NET format string (e.g. "0.00", "yyyyMMdd"); without one as
        /// ConvertToString(object).
        /// </summary>
        public static string ConvertToString(object val, Config.BaseType type, string formatStr)
        {
            IFormattable f = val as IFormattable;
            if (!string.IsNullOrEmpty(formatStr) && f != null)
                return f.ToString(formatStr, CultureInfo.InvariantCulture);
            return ConvertToString(val);
        }

        #endregion

        #region Binary data

        public static void AppendUint(byte[] message, uint val, ref int offset) { ByteUtility.AppendUint(message, val, ref offset); }
        public static void AppendUint16(byte[] message, ushort val, ref int offset) { ByteUtility.AppendUint16(message, val, ref offset); }
        public static void AppendUint64(byte[] message, ulong val, ref int offset) { ByteUtility.AppendUint64(message, val, ref offset); }
        public static void AppendDouble(byte[] buf, double val, ref int offset) { ByteUtility.AppendDouble(buf, val, ref offset); }
        public static bool BitBoolFromBytes(byte[] buf, int offset, int elementSize, int bitId) { return ByteUtility.BitBoolFromBytes(buf, offset, elementSize, bitId); }
        public static ushort Uint16FromBytes(byte[] buf, int offset) { return ByteUtility.Uint16FromBytes(buf, offset); }
        public static uint Uint32FromBytes(byte[] buf, int offset) { return ByteUtility.Uint32FromBytes(buf, offset); }
        public static ulong Uint64FromBytes(byte[] buf, int offset) { return ByteUtility.Uint64FromBytes(buf, offset); }
        public static short Int16FromBytes(byte[] buf, int offset) { return ByteUtility.Int16FromBytes(buf, offset); }
        public static int Int32FromBytes(byte[] buf, int offset) { return ByteUtility.Int32FromBytes(buf, offset); }
        public static long Int64FromBytes(byte[] buf, int offset) { return ByteUtility.Int64FromBytes(buf, offset); }
        public static float Float32FromBytes(byte[] buf, int offset) { return ByteUtility.Float32FromBytes(buf, offset); }
        public static double Float64FromBytes(byte[] buf, int offset) { return ByteUtility.Float64FromBytes(buf, offset); }

        /// <summary>
        /// Reads a fixed-size ASCII string field (ElementSize bytes, cut at the first NUL).
        /// </summary>
        public static string BinaryDataToString(BinaryDataType type, byte[] buf, int offset)
        {
            int len = Math.Min(type.ElementSize, buf.Length - offset);
            int end = Array.IndexOf(buf, (byte)0, offset, len);
            if (end >= 0)
                len = end - offset;
            return Encoding.ASCII.GetString(buf, offset, len);
        }

        /// <summary>
        /// Reads one element of a binary type at offset (the scalar case of SchemaUIBinary.GetData).
        /// </summary>
        public static object DataFromBytes(BinaryDataType type, byte[] buf, int offset)
        {
            switch (type.BinBaseType)
            {
                case BinaryDataType.BinaryBaseType.BIT_BOOL:
                    return BitBoolFromBytes(buf, offset, type.ElementSize, type.BitId);
                case BinaryDataType.BinaryBaseType.BYTE_BOOL:
                    return buf[offset] != 0;
                case BinaryDataType.BinaryBaseType.BYTE:
                case BinaryDataType.BinaryBaseType.UINT8:
                    return buf[offset];
                case BinaryDataType.BinaryBaseType.WORD:
                case BinaryDataType.BinaryBaseType.UINT16:
                    return Uint16FromBytes(buf, offset);
                case BinaryDataType.BinaryBaseType.DWORD:
                case BinaryDataType.BinaryBaseType.UINT32:
                    return Uint32FromBytes(buf, offset);
                case BinaryDataType.BinaryBaseType.QWORD:
                case BinaryDataType.BinaryBaseType.UINT64:
                    return Uint64FromBytes(buf, offset);
                case BinaryDataType.BinaryBaseType.INT8:
                    return (sbyte)buf[offset];
                case BinaryDataType.BinaryBaseType.INT16:
                    return Int16FromBytes(buf, offset);
                case BinaryDataType.BinaryBaseType.INT32:
                    return Int32FromBytes(buf, offset);
                case BinaryDataType.BinaryBaseType.INT64:
                    return Int64FromBytes(buf, offset);
                case BinaryDataType.BinaryBaseType.FLOAT32:
                    return Float32FromBytes(buf, offset);
                case BinaryDataType.BinaryBaseType.FLOAT64:
                    return Float64FromBytes(buf, offset);
                case BinaryDataType.BinaryBaseType.CHAR:
                    return (char)buf[offset];
                case BinaryDataType.BinaryBaseType.STRING:
                    return BinaryDataToString(type, buf, offset);
                case BinaryDataType.BinaryBaseType.DATETIME:
                    return new DateTime(Int64FromBytes(buf, offset)).ToLocalTime();
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Writes one element of a binary type at offset and moves offset past it (the inverse of
        /// DataFromBytes).
        /// </summary>
        public static void DataToBytes(object value, BinaryDataType type, byte[] buf, ref int offset)
        {
            DataType target = type.BinBaseType == BinaryDataType.BinaryBaseType.STRING ? DataType.STRING : type;
            object v = ConvertScalar(value, null, target);
            int start = offset;
            switch (type.BinBaseType)
            {
                case BinaryDataType.BinaryBaseType.BIT_BOOL:
                    ByteUtility.AppendBitBool(buf, (bool)v, ref offset, type.ElementSize, type.BitId);
                    break;
                case BinaryDataType.BinaryBaseType.BYTE_BOOL:
                    buf[offset++] = (byte)((bool)v ? 1 : 0);
                    break;
                case BinaryDataType.BinaryBaseType.BYTE:
                case BinaryDataType.BinaryBaseType.UINT8:
                    buf[offset++] = (byte)v;
                    break;
                case BinaryDataType.BinaryBaseType.INT8:
                    buf[offset++] = unchecked((byte)(sbyte)v);
                    break;
                case BinaryDataType.BinaryBaseType.CHAR:
                    buf[offset++] = (byte)(char)v;
                    break;
                case BinaryDataType.BinaryBaseType.WORD:
                case BinaryDataType.BinaryBaseType.UINT16:
                    AppendUint16(buf, (ushort)v, ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.INT16:
                    AppendUint16(buf, unchecked((ushort)(short)v), ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.DWORD:
                case BinaryDataType.BinaryBaseType.UINT32:
                    AppendUint(buf, (uint)v, ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.INT32:
                    AppendUint(buf, unchecked((uint)(int)v), ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.QWORD:
                case BinaryDataType.BinaryBaseType.UINT64:
                    AppendUint64(buf, (ulong)v, ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.INT64:
                    AppendUint64(buf, unchecked((ulong)(long)v), ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.FLOAT32:
                    ByteUtility.AppendFloat(buf, (float)v, ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.FLOAT64:
                    AppendDouble(buf, (double)v, ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.DATETIME:
                    AppendUint64(buf, unchecked((ulong)((DateTime)v).ToUniversalTime().Ticks), ref offset);
                    break;
                case BinaryDataType.BinaryBaseType.STRING:
                    ByteUtility.AppendString(buf, (string)v, ref offset, type.ElementSize);
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Every element takes ElementSize bytes, whatever the value wrote.
            offset = start + type.ElementSize;
        }

        /// <summary>
        /// Hex form of bytes for the logs ("0A FF 10"), cut to maxLen characters.
        /// </summary>
        public static string BytesToLogString(byte[] data, int maxLen)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in data)
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
                if (sb.Length >= maxLen)
                    break;
            }
            return sb.Length > maxLen ? sb.ToString(0, maxLen) : sb.ToString();
        }

        /// <summary>
        /// Reads back what BytesToLogString wrote; a cut-off last pair is dropped.
        /// </summary>
        public static byte[] LogStringToBytes(string str)
        {
            List<byte> bytes = new List<byte>();
            foreach (string part in str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part.Length == 2)
                    bytes.Add(byte.Parse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }
            return bytes.ToArray();
        }

        #endregion

        #region Schema paths

        /// <summary>
        /// Writes numeric path segments as indexes: "Order.Items.2.Qty" becomes "Order.Items[2].Qty".
        /// </summary>
        public static string convertToBracketedSchemaPath(string path)
        {
            return path.convertToBracketedSchemaName();
        }

        #endregion

        #region Streams (command channel framing)

        public static string ReadString(Stream stream) { return ByteUtility.ReadString(stream); }
        public static string ReadString(Socket socket) { return ByteUtility.ReadString(socket); }
        public static void WriteString(Socket socket, string s) { ByteUtility.WriteString(socket, s); }
        public static uint ReadUint(Socket socket) { return ByteUtility.ReadUint(socket); }
        public static void WriteUint(Socket socket, uint val) { ByteUtility.WriteUint(socket, val); }
        public static void ReadBytes(Socket socket, byte[] buf) { ByteUtility.ReadBytes(socket, buf); }
        public static void WriteString(Stream stream, string s) { ByteUtility.WriteString(stream, s); }
        public static void WriteUint(Stream stream, uint val) { ByteUtility.WriteUint(stream, val); }

        /// <summary>
        /// Drops the characters XML 1.0 does not allow, so a reply with stray control bytes still
        /// loads.
        /// </summary>
        public static string SanitizeXml(string xml)
        {
            if (xml == null)
                return null;
            StringBuilder sb = new StringBuilder(xml.Length);
            foreach (char c in xml)
            {
                if (XmlConvert.IsXmlChar(c) || char.IsSurrogate(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static bool ValidateIP(string ipAddr) { return NetUtility.ValidateIP(ipAddr); }

        #endregion

        #region XML files, signing and encryption

        public static string XmlToString(XmlDocument doc)
        {
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (XmlTextWriter xw = new XmlTextWriter(sw))
                {
                    xw.Formatting = Formatting.Indented;
                    doc.WriteContentTo(xw);
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Writes the document (ASCII, indented); unless the appliance has no power backup the
        /// file's metadata is flushed to disk too.
        /// </summary>
        public static void WriteXmlDocumentToFile(string filename, XmlDocument doc, PowerMode mode)
        {
            using (XmlTextWriter writer = new XmlTextWriter(filename, Encoding.ASCII))
            {
                writer.Formatting = Formatting.Indented;
                doc.WriteContentTo(writer);
                writer.Flush();
            }
            if (mode != PowerMode.NoBackup)
                FileUtility.FlushMetadata(filename);
        }

        /// <summary>
        /// The RSA key stored in keyFile (SELLELIN.CryptoUtility's format); null when the file is
        /// missing or cannot be read.
        /// </summary>
        public static RSACryptoServiceProvider LoadKey(string keyFile)
        {
            try
            {
                return CryptoUtility.LoadKey(keyFile);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The key that signs and checks the XML files the programs export (checksum.dat beside the
        /// program).
        /// </summary>
        private static string ChecksumKeyFile
        {
            get { return AppDomain.CurrentDomain.BaseDirectory + "checksum.dat"; }
        }

        /// <summary>
        /// Signs an exported document with the checksum key, so that VerifyXMLDoc accepts it on import.
        /// Throws when the key file is missing.
        /// </summary>
        public static void SignXMLDoc(XmlDocument doc)
        {
            RSACryptoServiceProvider key = LoadKey(ChecksumKeyFile);
            if (key == null)
                throw new CryptographicException("The SELLELIN encryption key file is missing.");
            SignXML(doc, key);
        }

        /// <summary>
        /// Checks a document's signature with the checksum key; error says why it is refused (empty on
        /// success).
        /// </summary>
        public static bool VerifyXMLDoc(XmlDocument doc, out string error)
        {
            RSACryptoServiceProvider key = LoadKey(ChecksumKeyFile);
            if (null == key)
            {
                error = "The SELLELIN encryption key file is missing.";
                return false;
            }

            if (!VerifySignature(doc, key))
            {
                error = "The XML file has been edited outside of the tManager. The import of edited XML files is not supported.";
                return false;
            }

            error = "";
            return true;
        }

        /// <summary>
        /// Loads an XML file and checks its signature as VerifyXMLDoc does.
        /// </summary>
        public static bool VerifyXMLFile(string filepath, out string error)
        {
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.Load(filepath);
            }
            catch (Exception)
            {
                error = "Error parsing the XML.";
                return false;
            }
            return VerifyXMLDoc(xml, out error);
        }

        /// <summary>
        /// Adds an enveloped XML signature made with key to the document.
        /// </summary>
        public static void SignXML(XmlDocument doc, RSA key)
        {
            SignedXml signedXml = new SignedXml(doc);
            signedXml.SigningKey = key;
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
        }

        /// <summary>
        /// Checks the document's enveloped signature against key; false when it is missing or wrong.
        /// </summary>
        public static bool VerifySignature(XmlDocument doc, RSA key)
        {
            XmlNodeList nodes = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (nodes.Count != 1)
                return false;
            SignedXml signedXml = new SignedXml(doc);
            signedXml.LoadXml((XmlElement)nodes[0]);
            return signedXml.CheckSignature(key);
        }

        /// <summary>
        /// Encrypts the document with a fresh Rijndael key; the key and IV go first, encrypted with
        /// the RSA key, then the length of the XML text, then the encrypted text.
        /// </summary>
        public static byte[] EncryptXML(XmlDocument doc, RSACryptoServiceProvider provider)
        {
            using (MemoryStream result = new MemoryStream())
            using (RijndaelManaged rm = new RijndaelManaged())
            {
                byte[] keyBytes = provider.Encrypt(rm.Key, false);
                result.WriteByte((byte)keyBytes.Length);
                result.Write(keyBytes, 0, keyBytes.Length);
                byte[] ivBytes = provider.Encrypt(rm.IV, false);
                result.WriteByte((byte)ivBytes.Length);
                result.Write(ivBytes, 0, ivBytes.Length);

                byte[] text = Encoding.UTF8.GetBytes(doc.OuterXml);
                byte[] size = new byte[4];
                int offset = 0;
                ByteUtility.AppendUint(size, (uint)text.Length, ref offset);
                result.Write(size, 0, size.Length);

                using (CryptoStream cs = new CryptoStream(result, rm.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(text, 0, text.Length);
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Reads what EncryptXML wrote.
        /// </summary>
        public static XmlDocument DecryptXML(Stream inStream, RSACryptoServiceProvider provider)
        {
            byte[] key = new byte[inStream.ReadByte()];
            ByteUtility.ReadBytes(inStream, key);
            byte[] decryptedKey = provider.Decrypt(key, false);
            byte[] iv = new byte[inStream.ReadByte()];
            ByteUtility.ReadBytes(inStream, iv);
            byte[] decryptedIV = provider.Decrypt(iv, false);
            byte[] size = new byte[4];
            ByteUtility.ReadBytes(inStream, size);
            int messageSize = ByteUtility.Int32FromBytes(size, 0);

            using (RijndaelManaged rm = new RijndaelManaged())
            using (CryptoStream cs = new CryptoStream(inStream, rm.CreateDecryptor(decryptedKey, decryptedIV), CryptoStreamMode.Read))
            {
                byte[] text = new byte[messageSize];
                int read = 0;
                while (read < messageSize)
                {
                    int n = cs.Read(text, read, messageSize - read);
                    if (n <= 0)
                        break;
                    read += n;
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Encoding.UTF8.GetString(text, 0, read));
                return doc;
            }
        }

        #endregion

        #region Event log

        /// <summary>
        /// The entries of the System event log written by one of the allowed sources.
        /// </summary>
        public static IList<EventLogEntry> ReadSystemEventLog(Set<string> allowedSources)
        {
            List<EventLogEntry> result = new List<EventLogEntry>();
            using (EventLog log = new EventLog("System"))
            {
                foreach (EventLogEntry entry in log.Entries)
                {
                    if (allowedSources.Contains(entry.Source))
                        result.Add(entry);
                }
            }
            return result;
        }

        #endregion
    }
}
