/*
 * Root node of a binary schema tree: it makes itself its own root, uses a backslash path separator
 * and tags its exported XML as a UIRootBinarySchema. Entries come in from a spreadsheet through
 * BinarySchema.FromXls, each one turned into a child node by CreateBinarySchemaEntry. Saving goes
 * the other way. SaveToXLSFile copies a template workbook, then SaveInfoToXls opens it through the
 * Jet OLE DB provider and writes one row per binary child. SaveInfoToXls drops a Main sheet, so it
 * expects a workbook that already has one, such as the copied template.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.OleDb;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
	public class UIRootBinarySchema : UIBinarySchema
	{
		public UIRootBinarySchema() { Init(); }
		public UIRootBinarySchema(Project project, string name) : base(project, name) { Init(); }
		public UIRootBinarySchema(UISchema other) : base(other) { Init(); }
		public UIRootBinarySchema(ConfigObjectFactory factory, XmlElement elem) { Init(); Import(factory, elem); }

		private void Init()
		{
			// Root points at the node itself, so path and root lookups stop here.
			Root = this;
			PathSeparator = "\\";
			SchemaType = SchemaType.Binary;
			SetDefaultSort(null);
		}
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			// The same attribute carries each class's own name; the ASCII root and the prototype
			// classes write theirs in this slot.
			elem.SetAttribute("SchemaType", "UIRootBinarySchema");
			return elem;
		}
		/// <summary>
		/// Loaded entries are appended as children; existing children are not cleared first, and
		/// the name argument is only passed to FromXls.
		/// </summary>
		public void LoadFromXLS(string name, string filename)
		{
			BinarySchema b = BinarySchema.FromXls(name, filename);
			foreach (BinarySchemaEntry entry in b.Entries)
			{
				CreateBinarySchemaEntry(Project, entry);
			}
		}

		public void SaveToXLSFile(string filename, string filesFolder)
		{
			// filesFolder is joined by plain concatenation, so it needs a trailing separator, e.g.
			// "files\\" + "SchemaTemplate.xls"; true overwrites an existing target file.
			File.Copy(filesFolder + "SchemaTemplate.xls", filename, true);
			SaveInfoToXls(filename);
		}
		public void SaveInfoToXls(string filename)
		{
			// The workbook path is spliced straight into the connection string; Excel 8.0 makes
			// Jet treat the file as an .xls workbook.
			string connectionString = @"Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + filename + ";Extended Properties=Excel 8.0;";
			using (OleDbConnection connection = new OleDbConnection(connectionString))
			{
				connection.Open();
				// The sheet must be created before the inserts below, which address it as
				// [BinarySchema$].
				String InsertStatement = @"CREATE TABLE [BinarySchema] (Name string,Type string,Offset integer,Length integer)";
				using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
				{
					cmd.ExecuteNonQuery();
				}

				InsertStatement = @"DROP TABLE [Main$]";
				using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
				{
					cmd.ExecuteNonQuery();
				}

				foreach (UISchema child in Children)
				{
					if (child is UIBinarySchema)
					{
						UIBinarySchema UISchemaChild = (UIBinarySchema)child;
						// Children whose Data is not a BinarySchemaEntry with a BinaryDataType are
						// skipped without a row.
						if ((UISchemaChild.Data is BinarySchemaEntry) && (UISchemaChild.Data.Type is BinaryDataType))
						{
							BinarySchemaEntry childEntry = (BinarySchemaEntry)UISchemaChild.Data;
							BinaryDataType childType = (BinaryDataType)childEntry.Type;
							// OLE DB binds the ? markers by position, so the AddWithValue calls
							// must follow the column order Name, Type, Offset, Length.
							InsertStatement = @"INSERT INTO [BinarySchema$] (Name,Type,Offset,Length) VALUES (?,?,?,?)";
							using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
							{
								cmd.Parameters.AddWithValue("Name", UISchemaChild.Name ?? "");
								cmd.Parameters.AddWithValue("Type", DataTypeToXLSString(UISchemaChild.Data.Type));
								cmd.Parameters.AddWithValue("Offset", childEntry.Offset);
								// The Length column comes from the data type's DataSize, not from
								// the entry itself.
								cmd.Parameters.AddWithValue("Length", childType.DataSize);
								cmd.ExecuteNonQuery();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Maps base types to spreadsheet type names; any other base type throws, which ends the
		/// save with the rows written so far left in place.
		/// </summary>
		private static String DataTypeToXLSString(DataType type)
		{
			switch (type.BaseType)
			{
				case Config.BaseType.CHAR:		return "char";
				case Config.BaseType.BOOL:		return "bool";
				case Config.BaseType.INT8:		return "int8";
				case Config.BaseType.INT16:		return "int16";
				case Config.BaseType.INT32:		return "int32";
				case Config.BaseType.INT64:		return "int64";
				case Config.BaseType.UINT8:		return "uint8";
				case Config.BaseType.UINT16:	return "uint16";
				case Config.BaseType.UINT32:	return "uint32";
				case Config.BaseType.UINT64:	return "uint64";
				case Config.BaseType.FLOAT32:	return "float32";
				case Config.BaseType.FLOAT64:	return "float64";
				case Config.BaseType.STRING:	return "string";
				default: throw new Exception("Unsupported type :" + type.ToString());
			}
		}
	}
}
