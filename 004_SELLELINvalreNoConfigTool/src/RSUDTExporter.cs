/*
 * Builds the whole L5X document in memory and writes it with one Save at the end. The nesting is
 * RSLogix5000Content, then a Controller context element, then DataTypes, with one DataType per
 * StructDef and one Member per StructMbr. The last StructDef in the list is the export's target
 * and every earlier one is context. LogixTypeName maps each member's base type to its Logix type
 * name, and LogixRadix picks the display radix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Writes user-defined types (UDTs made from an XML or JSON schema) as an L5X file, the XML
    /// export format that Logix controller software imports data types from.
    /// </summary>
    public static class RSUDTExporter
    {
        /// <summary>
        /// The list order matters: the last entry is the target. An empty list still writes a file,
        /// with an empty TargetName and an empty DataTypes element.
        /// </summary>
        public static void ExportUDTs(string filename, List<StructDef> udts)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));

            XmlElement root = doc.CreateElement("RSLogix5000Content");
            root.SetAttribute("SchemaRevision", "1.0");
            // For [Inner, Outer], TargetName is "Outer", Inner gets Use "Context" and Outer gets
            // "Target".
            root.SetAttribute("TargetName", udts.Count > 0 ? udts[udts.Count - 1].Name : "");
            root.SetAttribute("TargetType", "DataType");
            root.SetAttribute("ContainsContext", "true");
            // The invariant culture keeps the day and month names in English on any system locale.
            root.SetAttribute("ExportDate", DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture));
            doc.AppendChild(root);

            XmlElement controller = doc.CreateElement("Controller");
            controller.SetAttribute("Use", "Context");
            controller.SetAttribute("Name", "tManager");
            root.AppendChild(controller);

            XmlElement dataTypes = doc.CreateElement("DataTypes");
            dataTypes.SetAttribute("Use", "Context");
            controller.AppendChild(dataTypes);

            // Nested types come first in the list, so each type is declared before it is used.
            for (int i = 0; i < udts.Count; i++)
            {
                StructDef udt = udts[i];
                XmlElement dataType = doc.CreateElement("DataType");
                dataType.SetAttribute("Use", (i == udts.Count - 1) ? "Target" : "Context");
                dataType.SetAttribute("Name", udt.Name);
                dataType.SetAttribute("Family", "NoFamily");
                dataType.SetAttribute("Class", "User");

                XmlElement members = doc.CreateElement("Members");
                foreach (StructMbr mbr in udt.StructMbrs)
                {
                    XmlElement member = doc.CreateElement("Member");
                    member.SetAttribute("Name", mbr.Name);
                    member.SetAttribute("DataType", LogixTypeName(mbr.Type));
                    // Only the first array dimension is written; a scalar member writes "0". Dims
                    // {10} give "10", and dims {4, 5} give "4".
                    int[] dims = mbr.Type.ArrayDims;
                    member.SetAttribute("Dimension", (dims != null && dims.Length > 0) ? dims[0].ToString(CultureInfo.InvariantCulture) : "0");
                    member.SetAttribute("Radix", LogixRadix(mbr.Type));
                    member.SetAttribute("Hidden", "false");
                    member.SetAttribute("ExternalAccess", "Read/Write");
                    members.AppendChild(member);
                }
                dataType.AppendChild(members);
                dataTypes.AppendChild(dataType);
            }

            doc.Save(filename);
        }

        /// <summary>
        /// Each signed and unsigned integer size gets its own Logix name, for example INT16 to INT
        /// and UINT32 to UDINT. A struct member uses its struct's name, which resolves only if that
        /// struct is also a DataType in the list. Every base type not listed, the text types among
        /// them, maps to "STRING".
        /// </summary>
        private static string LogixTypeName(DataType type)
        {
            switch (type.BaseType)
            {
                case Config.BaseType.BOOL: return "BOOL";
                case Config.BaseType.INT8: return "SINT";
                case Config.BaseType.INT16: return "INT";
                case Config.BaseType.INT32: return "DINT";
                case Config.BaseType.INT64: return "LINT";
                case Config.BaseType.UINT8: return "USINT";
                case Config.BaseType.UINT16: return "UINT";
                case Config.BaseType.UINT32: return "UDINT";
                case Config.BaseType.UINT64: return "ULINT";
                case Config.BaseType.FLOAT32: return "REAL";
                case Config.BaseType.FLOAT64: return "LREAL";
                case Config.BaseType.STRUCT: return type.StructName;
                default: return "STRING";
            }
        }

        /// <summary>
        /// Floating types use the Float radix, struct and text types use NullType, and every other
        /// type (the integers and BOOL) uses Decimal.
        /// </summary>
        private static string LogixRadix(DataType type)
        {
            switch (type.BaseType)
            {
                case Config.BaseType.FLOAT32:
                case Config.BaseType.FLOAT64:
                    return "Float";
                case Config.BaseType.STRUCT:
                case Config.BaseType.STRING:
                case Config.BaseType.WSTRING:
                case Config.BaseType.CHAR:
                case Config.BaseType.WCHAR:
                    return "NullType";
                default:
                    return "Decimal";
            }
        }
    }
}
