/*
 * Root node of an ASCII schema tree whose FormatType decides which extra setting it keeps.
 * Delimited keeps a delimiter character, stored in XML as its decimal code. Template keeps the
 * template text. Entries load either from a spreadsheet or from a text template, whose %...%
 * fields each become a string entry. Saving writes the template text to a file. For fixed-length
 * and delimited layouts it instead copies a template workbook and fills it through Jet OLE DB.
 * Import reads the format attributes before handing the element to the base class.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.OleDb;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
	public class UIRootAsciiSchema : UIAsciiSchema
	{
		public AsciiSchemaType FormatType;
		public char Delimiter;
		public string Template; //string with % entry definitions using special syntax

		public UIRootAsciiSchema() { Init(); }
		public UIRootAsciiSchema(Project project, string name) : base(project, name) { Init(); }
		public UIRootAsciiSchema(UISchema other) : base (other) { Init(); }
		public UIRootAsciiSchema(ConfigObjectFactory factory, XmlElement elem) { Init(); Import(factory, elem); }

		private void Init()
		{
			Root = this;
			PathSeparator = "\\";
			SchemaType = SchemaType.ASCII;
			SetDefaultSort(null);
		}

		public override void Import(IConfigObjectFactory factory, XmlElement elem)
		{
			// A missing FormatType defaults to Template; an unknown name makes Enum.Parse throw
			// ArgumentException.
			string formatType = elem.GetAttribute("FormatType");
			if (String.IsNullOrEmpty(formatType))
				FormatType = AsciiSchemaType.Template;
			else
				FormatType = (AsciiSchemaType)Enum.Parse(typeof(AsciiSchemaType), formatType);

			// The delimiter is stored as its character code, e.g. "44" becomes ','. Invariant
			// culture keeps parsing independent of locale, and an empty or missing value makes
			// Int32.Parse throw.
			if (FormatType == AsciiSchemaType.Delimited)
				Delimiter = (char)Int32.Parse(
									  elem.GetAttribute("Delimiter"),
					   CultureInfo.InvariantCulture.NumberFormat);

			if (FormatType == AsciiSchemaType.Template)
				Template = elem.GetAttribute("Template");

			base.Import(factory, elem);
		}
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("SchemaType", "UIRootAsciiSchema");
			elem.SetAttribute("FormatType", FormatType.ToString());
			// FixedLength writes no extra attribute.
			switch (FormatType)
			{
				case AsciiSchemaType.Template:			elem.SetAttribute("Template", Template);	break;
				case AsciiSchemaType.Delimited:			elem.SetAttribute("Delimiter", ((int)Delimiter).ToString(CultureInfo.InvariantCulture.NumberFormat));	break;
			}
			return elem;
		}

		public void LoadFromFile(string name, string filename)
		{
			// The extension after the last dot is compared in lower case, so "Schema.XLSX" loads
			// as a workbook. A filename without a dot loads nothing.
			int sep = filename.LastIndexOf('.');
			if (sep != -1)
			{
				string extension = filename.Substring(sep + 1);
				if (extension.ToLower() == "xls" || extension.ToLower() == "xlsx")
				{
					try
					{
						LoadFromXLS(name, filename);
					}
					catch (OleDbException e)
					{
						// Only the message of the original exception is kept; it is not attached
						// as an inner exception.
						throw new ValidationException(
							"OleDbException occurred - " + e.Message + "\n" +
							"Either your file is not in the correct format or\n" +
							"you may need to install or repair Microsoft Office 2007");
					}
					catch (Exception e)
					{
						throw new ValidationException
						   (
							"Exception occurred - " + e.Message + "\nEither your file is not in the correct format or\n" +
							" you may need to repair Microsoft .NET Framework"
						   );
					}

				}
				else
				{ // throws exceptions
					// Any other extension is read whole as template text.
					string content = new StreamReader(filename).ReadToEnd();
					LoadAsciiTemplate(content);
				}
			}
		}
		private void LoadAsciiTemplate(string template)
		{
			// Loading a template always switches the format to Template and stores the full text.
			FormatType = AsciiSchemaType.Template;
			Template = template;

			int start;
			int end;
			string definitionString;

			string templateEntry = template;
			// pull out all variables inbetween '%' symbols

			while (true)
			{

				//still more definitions
				start = templateEntry.IndexOf('%');
				// Each pass consumes one field and continues after its closing '%': "%id:5% x
				// %name%" yields "id:5", then "name".
				if (start == -1)
					break;
				// An unmatched '%' makes end -1, so the Substring call below throws
				// ArgumentOutOfRangeException.
				end = templateEntry.IndexOf('%', start + 1);
				definitionString = templateEntry.Substring(start + 1, end - start - 1);

				//for now, use simplified parsing = name:length
				if (definitionString.Split(':').Length > 2)
					throw new ValidationException("Invalid Formatted ASCII entry, multiple ':' clauses in content.");

				StringEntry stringEntry = new StringEntry(definitionString);

				templateEntry = templateEntry.Substring(end + 1);
				string reason;
				// An invalid name throws; entries created on earlier passes remain as children.
				if (!Config.IsNameValid(stringEntry.varName, out reason))
				{
					throw new ValidationException("Entry name is invalid. " + reason);
				}
				// Every template field becomes a STRING entry, whatever its definition holds after
				// the ':'.
				CreateAsciiSchemaEntry(Project, new AsciiSchemaEntry(stringEntry.varName, new DataType(Config.BaseType.STRING)));
			}
		}
		public void LoadFromXLS(string name, string filename)
		{
			// Format and delimiter come from the workbook; Template is left unchanged.
			AsciiSchema fileSchema = AsciiSchema.FromXls(name, filename);
			FormatType = fileSchema.FormatType;
			Delimiter = fileSchema.Delimiter;

			foreach (AsciiSchemaEntry entry in fileSchema.Entries)
			{
				CreateAsciiSchemaEntry(Project, entry);
			}
		}
		public void SaveToTXTFile(string filename)
		{
			// The target file is overwritten; a null Template writes an empty file.
			using (StreamWriter outfile = new StreamWriter(filename))
			{
				outfile.Write(Template);
			}
		}
		public void SaveToXLSFile(string filename, string filesFolder)
		{
			File.Copy(filesFolder + "SchemaTemplate.xls", filename, true);
			// The Template format gets only the copied workbook, with no data written.
			switch (FormatType)
			{
				case AsciiSchemaType.FixedLength: SaveFixedInfoToXls(filename); break;
				case AsciiSchemaType.Delimited: SaveDelimitedInfoToXls(filename); break;
			}
		}
		public void SaveDelimitedInfoToXls(string filename)
		{
			string connectionString = @"Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + filename + ";Extended Properties=Excel 8.0;";
			using (OleDbConnection connection = new OleDbConnection(connectionString))
			{
				connection.Open();
				// These UPDATEs rely on the copied template having a Main sheet with FormatType
				// and Delimiter columns.
				String InsertStatement = @"UPDATE [Main$] SET FormatType='Delimited'";
				using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
				{
					cmd.ExecuteNonQuery();
				}

				InsertStatement = @"UPDATE [Main$] SET Delimiter=?";
				using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
				{
					// The workbook stores the delimiter as the character itself, while XML stores
					// its numeric code.
					cmd.Parameters.AddWithValue("Delimiter", Delimiter.ToString());
					cmd.ExecuteNonQuery();
				}

				// The sheet is created as Delimited and then addressed as [Delimited$] by the
				// inserts.
				InsertStatement = @"CREATE TABLE [Delimited] (Name string,Type string,RightJust string,FillChar string,DecPt string,DecDigits integer,DateFormat string)";
				using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
				{
					cmd.ExecuteNonQuery();
				}

				foreach (UISchema child in Children)
				{
					if (child is UIAsciiSchema)
					{
						UIAsciiSchema UISchemaChild = (UIAsciiSchema)child;
						if (UISchemaChild.Data is AsciiSchemaEntry)
						{
							AsciiSchemaEntry childEntry = (AsciiSchemaEntry)UISchemaChild.Data;

							InsertStatement = @"INSERT INTO [Delimited$] (Name,Type,RightJust,FillChar,DecPt,DecDigits,DateFormat) VALUES (?,?,?,?,?,?,?)";
							using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
							{
								cmd.Parameters.AddWithValue("Name", UISchemaChild.Name ?? "");
								cmd.Parameters.AddWithValue("Type", DataTypeToXLSString(UISchemaChild.Data.Type));

								// RightJust is "Yes" for right-justified entries and empty
								// otherwise; the fixed-length save uses the same rule.
								if (childEntry.LeftJustified)
									cmd.Parameters.AddWithValue("RightJust", "");
								else
									cmd.Parameters.AddWithValue("RightJust", "Yes");

								// A null FillChar is written as an empty string rather than a null
								// parameter.
								if (childEntry.FillChar == null)
									cmd.Parameters.AddWithValue("FillChar", "");
								else
									cmd.Parameters.AddWithValue("FillChar", childEntry.FillChar.ToString());

								// A decimal point is written only for FLOAT64 entries that have
								// one.
								if ((childEntry.Type.BaseType == Config.BaseType.FLOAT64) && (childEntry.DecimalChar != null))
									cmd.Parameters.AddWithValue("DecPt", childEntry.DecimalChar.ToString());
								else
									cmd.Parameters.AddWithValue("DecPt", "");

								// The parameters follow the column order of the INSERT, because
								// OLE DB binds ? markers by position.
								cmd.Parameters.AddWithValue("DecDigits", childEntry.DecimalDigits);
								cmd.Parameters.AddWithValue("DateFormat", childEntry.DateFormat ?? "");

								cmd.ExecuteNonQuery();
							}
						}
					}
				}
			}
		}
		public void SaveFixedInfoToXls(string filename)
		{
			string connectionString = @"Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + filename + ";Extended Properties=Excel 8.0;";
			using (OleDbConnection connection = new OleDbConnection(connectionString))
			{
				connection.Open();
				String InsertStatement = @"UPDATE [Main$] SET FormatType='Fixed'";
				using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
				{
					cmd.ExecuteNonQuery();
				}

				// Fixed-length layouts blank the Delimiter cell.
				InsertStatement = @"UPDATE [Main$] SET Delimiter=''";
				using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
				{
					cmd.ExecuteNonQuery();
				}

				InsertStatement = @"CREATE TABLE [Fixed] (Name string,Type string,Offset integer,Length integer,RightJust string,FillChar string,TermChar string,DecPt string,DecDigits integer,DateFormat string)";
				using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
				{
					cmd.ExecuteNonQuery();
				}

				foreach (UISchema child in Children)
				{
					if (child is UIAsciiSchema)
					{
						UIAsciiSchema UISchemaChild = (UIAsciiSchema)child;
						if (UISchemaChild.Data is AsciiSchemaEntry)
						{
							AsciiSchemaEntry childEntry = (AsciiSchemaEntry)UISchemaChild.Data;

							InsertStatement = @"INSERT INTO [Fixed$] (Name,Type,Offset,Length,RightJust,FillChar,TermChar,DecPt,DecDigits,DateFormat) VALUES (?,?,?,?,?,?,?,?,?,?)";
							using (OleDbCommand cmd = new OleDbCommand(InsertStatement, connection))
							{
								cmd.Parameters.AddWithValue("Name", UISchemaChild.Name ?? "");
								cmd.Parameters.AddWithValue("Type", DataTypeToXLSString(UISchemaChild.Data.Type));
								// Offset and Length come from the entry's StartOffset and Length.
								cmd.Parameters.AddWithValue("Offset", childEntry.StartOffset);
								cmd.Parameters.AddWithValue("Length", childEntry.Length);

								if (childEntry.LeftJustified)
									cmd.Parameters.AddWithValue("RightJust", "");
								else
									cmd.Parameters.AddWithValue("RightJust", "Yes");

								if (childEntry.FillChar == null)
									cmd.Parameters.AddWithValue("FillChar", "");
								else
									cmd.Parameters.AddWithValue("FillChar", childEntry.FillChar.ToString());

								// A null TerminateChar is written as an empty string.
								if (childEntry.TerminateChar == null)
									cmd.Parameters.AddWithValue("TermChar", "");
								else
									cmd.Parameters.AddWithValue("TermChar", childEntry.TerminateChar.ToString());

								if ((childEntry.Type.BaseType == Config.BaseType.FLOAT64) && (childEntry.DecimalChar != null))
									cmd.Parameters.AddWithValue("DecPt", childEntry.DecimalChar.ToString());
								else
									cmd.Parameters.AddWithValue("DecPt", "");

								cmd.Parameters.AddWithValue("DecDigits", childEntry.DecimalDigits);
								cmd.Parameters.AddWithValue("DateFormat", childEntry.DateFormat ?? "");

								cmd.ExecuteNonQuery();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The ASCII type names differ from the binary ones: INT32 is "integer", FLOAT64 is "real"
		/// and DATETIME is "date"; any other base type throws and stops the save.
		/// </summary>
		private static String DataTypeToXLSString(DataType type)
		{
			switch (type.BaseType)
			{
				case Config.BaseType.STRING: return "string";
				case Config.BaseType.INT32: return "integer";
				case Config.BaseType.FLOAT64: return "real";
				case Config.BaseType.DATETIME: return "date";
				default: throw new Exception("Unsupported type :" + type.ToString());
			}
		}

	}
}
