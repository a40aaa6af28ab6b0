/*
 * Maps data between named map entries and ASCII text laid out in one of three ways: a template
 * with %name:maxLen:format% placeholders, delimiter-separated fields, or fixed-width columns.
 * AsciiSchema reads and writes its settings as XML and can be built from an Excel workbook through
 * OLE DB. Its GetDocument fills the text from a Map, sending template schemas to
 * BuildDocFromTemplate and the other two kinds to BuildDoc. Each AsciiSchemaEntry holds one
 * field's layout and formatting: it cuts its value out of incoming text in GetData and formats an
 * outgoing value in ValToString. Entries read their schema through Parent, which the XML
 * constructor and both Excel loaders set on every entry they create. Template placeholders are
 * split once, at construction, into literal parts and StringEntry specs.
 */
using SELLELIN.valreNo.EditModel.Exceptions;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.Text;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// FormatType decides which members are used: Template needs the template and the parsed part
    /// lists, Delimited needs Delimiter and each entry's SequenceNum, and FixedLength needs each
    /// entry's StartOffset and Length.
    /// </summary>
    public class AsciiSchema : Schema
    {
        public override SchemaType SchemaType { get { return SchemaType.ASCII; } }
        /// <summary>
        /// A public field read at call time by GetDocument, Export and every entry's GetData and
        /// ValToString.
        /// </summary>
        public AsciiSchemaType FormatType;

        private string template;
        /// <summary>
        /// The setter only stores the text. The placeholder lists are filled only by the
        /// constructors that call ParseTemplate.
        /// </summary>
        public string Template { get { return template; } set { template = value; } }
        /// <summary>
        /// Export stores the delimiter as its integer character code, so a tab is written as "9".
        /// </summary>
        public char Delimiter;
        /// <summary>
        /// Holds the literal text around the placeholders. After ParseTemplate it has exactly one
        /// more item than stringEntries. BuildDocFromTemplate relies on this by writing part i
        /// before entry i and the last part at the end.
        /// </summary>
        private IList<string> messageParts = new List<string>();
        private IList<StringEntry> stringEntries = new List<StringEntry>();
        /// <summary>
        /// Built from Entries on the first BuildDoc call and then reused by later calls without
        /// being rebuilt.
        /// </summary>
        private List<AsciiSchemaEntry> entriesInSequence;

		/// <summary>
		/// Sets only the format type. FromXls uses this for fixed-length schemas and adds the
		/// entries afterwards.
		/// </summary>
		public AsciiSchema(string name, AsciiSchemaType formatType) : base(name)
		{
            this.FormatType = formatType;
        }

        public AsciiSchema(string name, string template) : base(name)
        {
            this.template = template;
            ParseTemplate();
        }

        public AsciiSchema(string name, char delimiter) : base(name)
        {
            FormatType = AsciiSchemaType.Delimited;
            Delimiter = delimiter;
        }

        /// <summary>
        /// Reads back the element that Export writes. The base constructor fills Entries, and then
        /// the Template child or the Delimiter attribute is read according to FormatType.
        /// </summary>
        public AsciiSchema(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
        {
            // add parents so that we can get at the required data.
            foreach (AsciiSchemaEntry child in this.Entries)
            {
                // GetData and ValToString on each entry read Parent.FormatType and
                // Parent.Delimiter, so this link has to exist before either is called.
                child.Parent = this;
            }
            string typeString = elem.GetAttribute("FormatType");
            if (string.IsNullOrEmpty(typeString))
            {
                this.FormatType = AsciiSchemaType.Template; // for backwards data file compatibility
            }
            else
            {
                // Enum.Parse takes the member name that Export writes with ToString, and it throws
                // on an unknown name.
                this.FormatType = (AsciiSchemaType)Enum.Parse(typeof(AsciiSchemaType), typeString);
            }
            switch (this.FormatType)
            {
                case AsciiSchemaType.Template:
                    // The template is the CDATA child of a Template element, as Export writes it,
                    // so characters such as '<' and '&' are kept without XML escaping.
                    XmlCDataSection section = (XmlCDataSection)elem.SelectSingleNode("Template/text()");
                    template = section.Value;
                    ParseTemplate();
                    break;

                case AsciiSchemaType.Delimited:
                    // The delimiter is an integer character code, read with the invariant culture.
                    this.Delimiter = (char)int.Parse(elem.GetAttribute("Delimiter"), CultureInfo.InvariantCulture);
                    break;

                // A fixed-length layout lives entirely in the entries' offsets and lengths, so
                // nothing more is read here.
                case AsciiSchemaType.FixedLength:
                    break;

                default:
                    throw new Exception("Unkown schema type: " + this.FormatType.ToString());
            }
            
        }

        /// <summary>
        /// Writes the attributes and the child that the XML constructor reads back. FixedLength
        /// adds no attribute here.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "AsciiSchema");
            elem.SetAttribute("FormatType", this.FormatType.ToString());
            switch (this.FormatType)
            {
                case AsciiSchemaType.Template:
                    XmlElement templateSection = doc.CreateElement("Template");
                    templateSection.AppendChild(doc.CreateCDataSection(this.template));
                    elem.AppendChild(templateSection);
                    break;

                case AsciiSchemaType.Delimited:
                    elem.SetAttribute("Delimiter", ((int)this.Delimiter).ToString(CultureInfo.InvariantCulture.NumberFormat));
                    break;
            }
            return elem;
        }

        /// <summary>
        /// Walks the template left to right. Each lone '%' opens a placeholder that the next '%'
        /// closes. The text before it becomes a message part, the text between the two becomes a
        /// StringEntry, and the loop goes on with the remainder. Example: "Hi %NAME:5% !" gives the
        /// parts "Hi " and " !" and one entry NAME with maxLen 5.
        /// </summary>
        private void ParseTemplate()
        {
            string workString = template;
            while (true)
            {
                int next = GetSinglePercentIndex(workString);
                if (next == -1)
                {
                    messageParts.Add(workString);
                    break;
                }
                messageParts.Add(workString.Substring(0, next));
                // The closing '%' is found with a plain search, so a spec ends at the first '%'
                // after the opening one.
                int following = workString.IndexOf('%', next + 1);
                // With no closing '%', the loop stops after the text before the opening '%' has
                // been added. The parts still outnumber the entries by one, and nothing from that
                // '%' onward is kept.
                if (following == -1)
                {
                    // File is ill-formed: no terminating '%'
                    break;
                }
                stringEntries.Add(new StringEntry(workString.Substring(next + 1, following - next - 1)));
                workString = workString.Substring(following + 1);
            }
        }

        /// <summary>
        /// Returns the index of the first '%' that is not followed by another '%'. Each doubled
        /// "%%" is skipped and stays in the message part unchanged. Example: in "a%%b%x%" the pair
        /// at index 1 is skipped and 4 is returned.
        /// </summary>
        private int GetSinglePercentIndex(string message)
        {
            int start = 0;
            int result;
            char ch = ' ';
            do
            {
                result = message.IndexOf('%', start);
                if (result == -1)
                {
                    return -1;  // no more '%"
                }
                int nextIndex = result + 1;
                // A '%' in the last position has no following character, so it is returned as a
                // lone '%'. ParseTemplate then finds no closing '%'.
                if (message.Length <= nextIndex)
                {
                    break;
                }
                ch = message[nextIndex];
                start = nextIndex + 1;
            } while (ch == '%');    // lone %% are not a problem
            return result;
        }

        /// <summary>
        /// SEQUENCENO is an optional map entry whose data must unbox as an int. It becomes the
        /// output document's sequence number. With no map, or no such entry, -1 is used.
        /// </summary>
        public override BFDocument GetDocument(Schema inputSchema, BFDocument doc,
            Map map, Dictionary<string, object> mappingContext, out List<string> errors)
        {
            Stack<ForeachFrame> foreachStack = new Stack<ForeachFrame>();
            int sequenceNum = -1;
            if (map != null)
            {
                MapEntry sequenceEntry = map.GetEntry("SEQUENCENO");
                if (sequenceEntry != null)
                {
                    sequenceNum = (int)sequenceEntry.GetData(mappingContext, foreachStack, inputSchema, doc);
                }
            }
            switch (FormatType)
            {
                case AsciiSchemaType.Template:
                    return BuildDocFromTemplate(mappingContext, inputSchema, doc, map, sequenceNum, out errors);

                case AsciiSchemaType.Delimited:
                case AsciiSchemaType.FixedLength:
                    return BuildDoc(mappingContext, inputSchema, doc, map, sequenceNum, out errors);

                default:
                    throw new MappingException("Unsupported format: " + FormatType.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the text by writing part i, then the value for placeholder i, and the last part
        /// at the end. A placeholder with no map entry, or with null data, adds nothing. Any
        /// exception while mapping is added to errors, and the rest of the template is still
        /// written.
        /// </summary>
        private BFDocument BuildDocFromTemplate(Dictionary<string, object> mappingContext,
            Schema inputSchema, BFDocument doc, Map map, int sequenceNum,
            out List<string> errors)
        {
            errors = new List<string>();

            StringBuilder resultBuilder = new StringBuilder(1000);
            Stack<ForeachFrame> foreachStack = new Stack<ForeachFrame>();

            for (int i = 0; i < stringEntries.Count; ++i)
            {
                StringEntry entry = stringEntries[i];
                resultBuilder.Append(messageParts[i]);

                try
                {
                    MapEntry mapEntry = map.GetEntry(entry.varName);
                    if (mapEntry == null)
                    {
                        continue;
                    }
                    object data = mapEntry.GetData(mappingContext, foreachStack, inputSchema, doc);
                    if (data == null)
                    {
                        continue;
                    }
                    // The placeholder's format string and the map entry's destination base type
                    // choose the text form. formatStr is null when the spec has fewer than three
                    // parts.
                    string dataString = Util.ConvertToString(data, mapEntry.DestType.BaseType, entry.formatStr);
                    // A maxLen of 0, which is what a spec without one gets, means no limit.
                    // Otherwise the text is cut, not rounded: maxLen 3 turns "ABCDE" into "ABC".
                    if (entry.maxLen > 0 && dataString.Length > entry.maxLen)
                    {
                        dataString = dataString.Substring(0, entry.maxLen);
                    }
                    resultBuilder.Append(dataString);
                }
                catch (Exception e)
                {
                    errors.Add("Error mapping data to " + entry.varName + ": " + e.Message);
                }
            }
            // add final message part
            resultBuilder.Append(messageParts[messageParts.Count - 1]);

            // The output keeps the input document's timestamp.
            BFDocument result = new BFDocument(resultBuilder.ToString(), doc.Timestamp, sequenceNum);
            return result;
        }

        /// <summary>
        /// Writes each schema entry in layout order. In Delimited text, fields are separated by
        /// Delimiter and gaps in SequenceNum become empty fields. In FixedLength text, spaces fill
        /// up to each StartOffset and ValToString pads each value to Length.
        /// </summary>
        private BFDocument BuildDoc(Dictionary<string, object> mappingContext, Schema inputSchema,
            BFDocument doc, Map map, int sequenceNum, out List<string> errors)
        {
            errors = new List<string>();
            StringBuilder resultBuilder = new StringBuilder();
            Stack<ForeachFrame> foreachStack = new Stack<ForeachFrame>();

            int delimitedSeq = -1;
            int fixedOffset = 0;

            if (entriesInSequence == null)
            {
                entriesInSequence = new List<AsciiSchemaEntry>();
                foreach (AsciiSchemaEntry entry in Entries)
                {
                    entriesInSequence.Add(entry);
                }
                switch (FormatType)
                {
                    case AsciiSchemaType.Delimited:
                        // Sorting puts the entries in output order, so the gap loops below only
                        // ever append.
                        entriesInSequence.Sort(delegate (AsciiSchemaEntry x, AsciiSchemaEntry y)
                        {
                            return x.SequenceNum - y.SequenceNum;
                        });
                        break;

                    case AsciiSchemaType.FixedLength:
                        entriesInSequence.Sort(delegate (AsciiSchemaEntry x, AsciiSchemaEntry y)
                        {
                            return x.StartOffset - y.StartOffset;
                        });
                        break;
                }
            }
            foreach (AsciiSchemaEntry entry in entriesInSequence)
            {
                switch (FormatType)
                {
                    case AsciiSchemaType.Delimited:
                        // delimitedSeq is the last sequence number written; starting at -1 means
                        // field 0 gets no leading delimiter. Example with entries 0 and 2 and ',':
                        // entry 0 writes "a,", this loop adds one more ',' for entry 2, and entry
                        // 2 writes "c,", giving "a,,c," with field 1 empty.
                        while (delimitedSeq < entry.SequenceNum - 1)
                        {
                            resultBuilder.Append(Delimiter);
                            ++delimitedSeq;
                        }
                        delimitedSeq = entry.SequenceNum;
                        break;

                    case AsciiSchemaType.FixedLength:
                        // Any gap before StartOffset is filled with spaces, not with the entry's
                        // FillChar.
                        while (fixedOffset < entry.StartOffset)
                        {
                            resultBuilder.Append(' ');
                            ++fixedOffset;
                        }
                        break;
                }
                try
                {
                    MapEntry mapEntry = map.GetEntry(entry.Name);
                    // Any exception in this block is added to errors, and nothing is written for
                    // the field.
                    object data = mapEntry.GetData(mappingContext, foreachStack, inputSchema, doc);
                    resultBuilder.Append(entry.ValToString(data));
                    // fixedOffset moves only after a success, so after a failed field the next
                    // entry's padding covers the failed span with spaces. Example: with fields at
                    // 0 (length 5) and 5 (length 3), if the first fails, five spaces are written
                    // before the second.
                    fixedOffset = entry.StartOffset + entry.Length;
                }
                catch (Exception e)
                {
                    errors.Add("Error mapping data to " + entry.Name + ": " + e.Message);
                }
                if (FormatType == AsciiSchemaType.Delimited)
                {
                    // Every field, the last included, is followed by a delimiter, so the text ends
                    // with Delimiter.
                    resultBuilder.Append(Delimiter);
                }
            }
            return new BFDocument(resultBuilder.ToString(), doc.Timestamp, sequenceNum);
        }

        /// <summary>
        /// Builds a schema from an Excel workbook. The first row of sheet Main gives FormatType
        /// ("delimited" or "fixed", in any case) and Delimiter. The Delimited or Fixed sheet then
        /// gives one entry per row.
        /// </summary>
        public static AsciiSchema FromXls(string name, string filename)
        {
            AsciiSchema schema = null;
            string connString;
            // .xlsx names open with the ACE OLE DB provider, and any other name opens with the JET
            // 4.0 provider.
            if (filename.ToLower().EndsWith(".xlsx"))
            {
                connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filename +
                ";Extended Properties=Excel 8.0;";
            }
            else
            {
                connString = "Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + filename +
                    ";Extended Properties=Excel 8.0;";
            }
            using (OleDbConnection conn = new OleDbConnection(connString))
            {
                conn.Open();
				using (OleDbCommand cmd = new OleDbCommand("SELECT FormatType,Delimiter FROM [Main$]", conn))
				using (OleDbDataReader reader = cmd.ExecuteReader())
				{
					// Only the first row of Main is read.
					reader.Read();
					string type = reader.GetString(0);
					char? delimiter;
					switch (type.ToLower())
					{
						case "delimited":
							// The delimiter may be a single character or a constant that
							// HandleChar turns into a character code. An empty value ends in an
							// exception.
							delimiter = HandleChar(reader.GetString(1));
							if (!delimiter.HasValue)
							{
								throw new Exception("No delimiter specified on sheet Main");
							}
							schema = new AsciiSchema(name, delimiter.Value);
							LoadDelimited(schema, conn);
							break;

						case "fixed":
							schema = new AsciiSchema(name, AsciiSchemaType.FixedLength);
							LoadFixed(schema, conn);
							break;

						default:
							throw new Exception("Unknown FormatType: " + type);
					}
				}
			}
            return schema;
        }

        /// <summary>
        /// Each row becomes an entry whose SequenceNum is its zero-based row position, so sheet
        /// order is field order. Offsets and lengths are 0, and no terminator is set.
        /// </summary>
        private static void LoadDelimited(AsciiSchema schema, OleDbConnection conn)
        {
            int sequenceNum = 0;
			using (OleDbCommand cmd = new OleDbCommand(
					"SELECT Name,Type,RightJust,FillChar,DecPt,DecDigits,DateFormat FROM [Delimited$]", conn))
			using (OleDbDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					string name = reader.GetString(0);
					DataType type = XLSStringToDataType(reader.GetString(1));
					// RightJust is a yes/no text column. Only the text "yes", in any case, makes a
					// field right-justified; a blank or non-text cell leaves it left-justified.
					bool leftJustified = true;
					object temp = reader.GetValue(2);
					if (temp is string)
					{
						string temps = ((string)temp).ToLower();
						leftJustified = String.IsNullOrEmpty(temps) || temps != "yes";
					}
					// A fill character is optional for delimited fields, and an empty cell gives
					// null.
					char? fillChar = HandleChar(reader.GetValue(3));
					bool fixedReal = false;
					char decimalChar = '.';
					int decimalDigits = 0;
					// Decimal settings are read only for Real rows and DateFormat only for Date
					// rows. Other rows keep the defaults above.
					if (type.BaseType == Config.BaseType.FLOAT64)
					{
						object decPtVal = reader.GetValue(4);
						object decDigitsVal = reader.GetValue(5);
						HandleFloatFormat(decPtVal, decDigitsVal, out fixedReal, out decimalChar, out decimalDigits);
					}
					string dateFormat = null;
					if (type.BaseType == Config.BaseType.DATETIME)
					{
						// Any failure reading the DateFormat cell leaves dateFormat null, and
						// GetData then falls back to DateTime.TryParse.
						try
						{
							dateFormat = reader.GetString(6);
						}
						catch (Exception)
						{
						}
					}
					AsciiSchemaEntry entry = new AsciiSchemaEntry(name, type, leftJustified, fillChar,
						null, fixedReal, decimalDigits, decimalChar, dateFormat, 0, 0, sequenceNum);
					entry.Parent = schema;
					schema.Entries.Add(entry);
					++sequenceNum;
				}
			}
		}

        /// <summary>
        /// Each row becomes a fixed-length entry. Offset and Length are numeric cells, read as
        /// double and truncated to int, and every sequence number is 0.
        /// </summary>
        private static void LoadFixed(AsciiSchema schema, OleDbConnection conn)
        {
            using (OleDbCommand cmd = new OleDbCommand(
                "SELECT Name,Type,Offset,Length,RightJust,FillChar,TermChar,DecPt,DecDigits,DateFormat "
                    + "FROM [Fixed$]", conn))
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = reader.GetString(0);
                    DataType type = XLSStringToDataType(reader.GetString(1));
                    int offset = (int)reader.GetDouble(2);
                    int length = (int)reader.GetDouble(3);
                    bool leftJustified = true;
                    object temp = reader.GetValue(4);
                    if (temp is string)
                    {
                        string temps = ((string)temp).ToLower();
                        leftJustified = String.IsNullOrEmpty(temps) || temps != "yes";
                    }
                    char? fillChar = HandleChar(reader.GetValue(5));
                    // A fixed field needs a fill character, because ValToString pads every value
                    // out to Length with it.
                    if (!fillChar.HasValue)
                    {
                        throw new Exception("Fill character is required for fixed-length fields");
                    }
                    char? termChar = HandleChar(reader.GetValue(6));
                    // A terminator is accepted only on left-justified fields, where ValToString
                    // writes it right after the value and TrimFill stops reading at it.
                    if (!leftJustified && termChar.HasValue)
                    {
                        throw new Exception("Terminate character not allowed on right-justified fields");
                    }
                    bool fixedReal = false;
                    char decimalChar = '.';
                    int decimalDigits = 0;
                    if (type.BaseType == Config.BaseType.FLOAT64)
                    {
                        object decPtVal = reader.GetValue(7);
                        object decDigitsVal = reader.GetValue(8);
                        HandleFloatFormat(decPtVal, decDigitsVal, out fixedReal, out decimalChar, out decimalDigits);
                    }
                    string dateFormat = null;
                    if (type.BaseType == Config.BaseType.DATETIME)
                    {
                        try
                        {
                            dateFormat = reader.GetString(9);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    AsciiSchemaEntry entry = new AsciiSchemaEntry(name, type, leftJustified, fillChar, termChar,
                        fixedReal, decimalDigits, decimalChar, dateFormat, offset, length, 0);
                    entry.Parent = schema;
                    schema.Entries.Add(entry);
                }
            }
        }

        /// <summary>
        /// Turns a cell value into a character. A non-string, such as the DBNull of an empty cell,
        /// or an empty string gives null, and a single character is used as it is. Longer text must
        /// be a constant that Util.checkConst reads as an INT32 or UINT32, which is then cast to a
        /// character code.
        /// </summary>
        private static char? HandleChar(object val)
        {
            if (val is string)
            {
                string s = (string)val;
                if (string.IsNullOrEmpty(s))
                {
                    return null;
                }
                if (s.Length == 1)
                {
                    return s[0];
                }
                // The throw for other constant types is caught as well, so every failure surfaces
                // with the same message.
                try
                {
                    DataType defaultStringType;
                    object result = Util.checkConst(ref s, false, out defaultStringType);
					switch (defaultStringType.BaseType)
					{
						case Config.BaseType.INT32:
							return (char)((int)result);

						case Config.BaseType.UINT32:
							return (char)((uint)result);

						default:
							throw new Exception("Illegal character specifier: " + (val == null ? "null" : val.ToString()));
					}
                }
                catch (Exception)
                {
                    throw new Exception("Illegal character specifier: " + (val == null ? "null" : val.ToString()));
                }
            }
            return null;
        }

        /// <summary>
        /// Chooses between two real layouts. With no DecPt text the field is fixed-point, and the
        /// numeric DecDigits cell gives the count of implied fraction digits. With DecPt text, that
        /// character is the written separator and DecDigits is ignored.
        /// </summary>
        private static void HandleFloatFormat(object decPtVal, object decDigitVal, out bool fixedReal, out char decPoint, out int decDigits)
        {
            fixedReal = false;
            decPoint = '.';
            decDigits = 0;
            if (!(decPtVal is String) || string.IsNullOrEmpty((string)decPtVal))
            {
                fixedReal = true;
                if (decDigitVal is Double)
                {
                    decDigits = (int)(double)decDigitVal;
                    return;
                }
                throw new Exception("Either DecPt or DecDigits is required for entries of type Real");
            }
            // decPtVal is a non-empty string here, so HandleChar either returns a character or
            // throws.
            decPoint = HandleChar(decPtVal).Value;
        }

        /// <summary>
        /// Maps the sheet's Type text, case-insensitively, to one of four data types. Any other
        /// text throws.
        /// </summary>
        private static DataType XLSStringToDataType(string type)
        {            
            switch (type.ToLower())
            {
                case "string":
                    return DataType.STRING;

                case "integer":
                    return DataType.INT32;

                case "real":
                    return DataType.FLOAT64;

                case "date":
                    return DataType.DATETIME;

                default:
                    throw new Exception("Unsupported type :" + type);
            }
        }
    }

    /// <summary>
    /// Holds one placeholder spec in the form name[:maxLen[:format]].
    /// </summary>
    internal class StringEntry
    {
        public string varName;
        public int maxLen;
        public string formatStr;

        /// <summary>
        /// Splits on ':' but keeps everything after the second colon as the format, so a format may
        /// itself contain colons. Example: "AMT:10:HH:mm" gives varName "AMT", maxLen 10 and
        /// formatStr "HH:mm".
        /// </summary>
        public StringEntry(string spec)
        {
            string[] parts = spec.Split(':');
            varName = parts[0];
            if (parts.Length > 1)
            {
                // A maxLen part that is not an integer, an empty one included, throws
                // FormatException, and that fails the schema's constructor.
                maxLen = int.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            if (parts.Length > 2)
            {
                formatStr = spec.Substring(parts[0].Length + parts[1].Length + 2);
            }
        }
    }

    /// <summary>
    /// Describes one field: where it sits (SequenceNum for delimited text, StartOffset and Length
    /// for fixed-length text) and how its text is padded, terminated and formatted.
    /// </summary>
    public class AsciiSchemaEntry : SchemaEntry
    {
        public override DataType Type { get { return type; } set { type = value; } }
        private DataType type;

        /// <summary>
        /// Must be set before GetData or ValToString is called, because both read its FormatType
        /// and Delimiter.
        /// </summary>
        public AsciiSchema Parent;

        /// <summary>
        /// When true, the value is written first and padding follows it. When false, the padding
        /// goes before the value.
        /// </summary>
        public bool LeftJustified;
        public char? FillChar;
        /// <summary>
        /// Written after a value shorter than its fixed field, or after every delimited value. When
        /// reading, it marks the end of a left-justified value.
        /// </summary>
        public char? TerminateChar;
        /// <summary>
        /// When true, reals are written with no separator and the last DecimalDigits characters are
        /// the fraction. When false, DecimalChar is written as the separator.
        /// </summary>
        public bool FixedReal;
        public int DecimalDigits;
        public char? DecimalChar;
        public string DateFormat;
        /// <summary>
        /// StartOffset and Length are zero-based character positions in fixed-length text, and
        /// SequenceNum is the zero-based field index in delimited text.
        /// </summary>
        public int StartOffset;
        public int Length;
        public int SequenceNum;

        public AsciiSchemaEntry(string name, DataType type, bool leftJustified, char? fillChar, char? terminateChar,
            bool fixedReal, int decimalDigits, char? decimalChar, string dateFormat, int startOffset, int length, int sequenceNum) : base(name, type)
        {
            this.LeftJustified = leftJustified;
            this.FillChar = fillChar;
            this.TerminateChar = terminateChar;
            this.FixedReal = fixedReal;
            this.DecimalDigits = decimalDigits;
            this.DecimalChar = decimalChar;
            this.DateFormat = dateFormat;
            this.StartOffset = startOffset;
            this.Length = length;
            this.SequenceNum = sequenceNum;
        }

        public AsciiSchemaEntry(string name, DataType type) : base(name, type)
        {
        }

        /// <summary>
        /// Reads the attributes that Export writes. Character attributes hold integer codes, and a
        /// missing numeric attribute leaves 0.
        /// </summary>
        public AsciiSchemaEntry(IConfigObjectFactory factory, XmlElement elem) : base(elem)
        {
            XmlElement typeElem = (XmlElement)elem.SelectSingleNode("DataType");
            this.type = factory.CreateDataType(typeElem);
            // A missing or non-boolean LeftJustified attribute leaves false, which means
            // right-justified.
            bool.TryParse(elem.GetAttribute("LeftJustified"), out LeftJustified);
            string FillCharString = elem.GetAttribute("FillChar");
            // Handle unprintable char issue
            if (!string.IsNullOrEmpty(FillCharString))
            {
                FillChar = (char)(int.Parse(FillCharString, CultureInfo.InvariantCulture));
            }
            string TerminateCharString = elem.GetAttribute("TerminateChar");
            if (!string.IsNullOrEmpty(TerminateCharString))
            {
                TerminateChar = (char)(int.Parse(TerminateCharString, CultureInfo.InvariantCulture));
            }
            string fixedReal = elem.GetAttribute("FixedReal");
            if (!string.IsNullOrEmpty(fixedReal))
            {
                FixedReal = bool.Parse(fixedReal);
                // FixedReal chooses which one of DecimalDigits and DecimalChar is read, matching
                // what Export writes. With no FixedReal attribute, neither is read.
                if (FixedReal)
                {
                    int.TryParse(elem.GetAttribute("DecimalDigits"), NumberStyles.Integer, CultureInfo.InvariantCulture, out DecimalDigits);
                }
                else
                {
                    int decimalChar;
                    int.TryParse(elem.GetAttribute("DecimalChar"), NumberStyles.Integer, CultureInfo.InvariantCulture, out decimalChar);
                    DecimalChar = (char)decimalChar;
                }
            }
            // GetAttribute returns "" for a missing attribute, so after this constructor
            // DateFormat is "" rather than null.
            DateFormat = elem.GetAttribute("DateFormat");
            string startOffset = elem.GetAttribute("StartOffset");
            if (!string.IsNullOrEmpty(startOffset))
            {
                int.TryParse(startOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out StartOffset);
            }
            string length = elem.GetAttribute("Length");
            if (!string.IsNullOrEmpty(length))
            {
                int.TryParse(length, NumberStyles.Integer, CultureInfo.InvariantCulture, out Length);
            }
            string sequenceNum = elem.GetAttribute("SequenceNum");
            if (!string.IsNullOrEmpty(sequenceNum))
            {
                int.TryParse(sequenceNum, NumberStyles.Integer, CultureInfo.InvariantCulture, out SequenceNum);
            }
        }

        /// <summary>
        /// Numbers equal to 0 are left out, and the XML constructor reads a missing number back as
        /// 0.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "AsciiSchemaEntry");
            elem.AppendChild(this.type.Export(doc));
            elem.SetAttribute("LeftJustified", this.LeftJustified.ToString());
            if (FillChar.HasValue)
            {
                // Characters are written as integer codes, so unprintable fill or terminator
                // characters stay valid inside an attribute.
                elem.SetAttribute("FillChar", ((int)FillChar.Value).ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            if (TerminateChar.HasValue)
            {
                elem.SetAttribute("TerminateChar", ((int)TerminateChar.Value).ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            elem.SetAttribute("FixedReal", FixedReal.ToString());
            if (FixedReal)
            {
                if (DecimalDigits != 0)
                {
                    elem.SetAttribute("DecimalDigits", DecimalDigits.ToString(CultureInfo.InvariantCulture.NumberFormat));
                }
            }
            else
            {
                if (DecimalChar.HasValue)
                {
                    elem.SetAttribute("DecimalChar", ((int)DecimalChar.Value).ToString(CultureInfo.InvariantCulture.NumberFormat));
                }
            }
            if (!string.IsNullOrEmpty(DateFormat))
            {
                elem.SetAttribute("DateFormat", DateFormat);
            }
            if (StartOffset != 0)
            {
                elem.SetAttribute("StartOffset", StartOffset.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            if (Length != 0)
            {
                elem.SetAttribute("Length", Length.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            if (SequenceNum != 0)
            {
                elem.SetAttribute("SequenceNum", SequenceNum.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            return elem;
        }

        /// <summary>
        /// Reads this field from a document whose Data is the whole text. The raw field is cut out
        /// by layout, TrimFill strips fill and terminator characters, and the rest is converted to
        /// the entry's base type.
        /// </summary>
        public override object GetData(BFDocument doc)
        {
            string allData = (string)doc.Data;
            string data;
            switch (Parent.FormatType)
            {
                case AsciiSchemaType.FixedLength:
                    // Example: StartOffset 10 with Length 5 needs at least 15 characters. A
                    // shorter text throws rather than returning part of the field.
                    if (allData.Length < StartOffset + Length)
                    {
                        throw new MappingException("Missing data for " + Name);
                    }
                    data = allData.Substring(StartOffset, Length);
                    break;

                case AsciiSchemaType.Delimited:
                    data = GetDelimitedField(allData);
                    break;

                default:
                    throw new MappingException("Unsupported format type: " + Parent.FormatType.ToString());
            }

            data = TrimFill(data);
            switch (type.BaseType)
            {
                case Config.BaseType.STRING:
                    return data;

                case Config.BaseType.INT32:
                    // Integers are parsed with the invariant culture, and a field that TrimFill
                    // leaves empty throws FormatException.
                    return int.Parse(data, CultureInfo.InvariantCulture);

                case Config.BaseType.FLOAT64:
                    return HandleReal(data);

                case Config.BaseType.DATETIME:
                    DateTime theTime;
                    // Dates are parsed in the current culture, first with DateFormat when one is
                    // set, then with DateTime.TryParse.
                    if ((!string.IsNullOrEmpty(DateFormat)
                            && DateTime.TryParseExact(data, DateFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out theTime))
                        || DateTime.TryParse(data, out theTime))
                    {
                        return theTime;
                    }
                    throw new MappingException("Unrecognized date format: " + data);

                default:
                    throw new MappingException("Unsupported type in schema: " + type.BaseType.ToString());
            }
        }

        /// <summary>
        /// Skips SequenceNum delimiters and returns the text up to the next delimiter, or to the
        /// end. Example with ',' and "a,b,c": SequenceNum 1 gives "b", 2 gives "c", and 3 throws
        /// because only two delimiters exist.
        /// </summary>
        private String GetDelimitedField(string data)
        {
            int offset = 0;
            for (int i = 0; i < SequenceNum; ++i)
            {
                int index = data.IndexOf(Parent.Delimiter, offset);
                if (index < 0)
                {
                    throw new MappingException("Couldn't find field for " + Name);
                }
                offset = index + 1;
            }
            int endIndex = data.IndexOf(Parent.Delimiter, offset);
            if (endIndex >= 0)
            {
                return data.Substring(offset, endIndex - offset);
            }
            else
            {
                return data.Substring(offset);
            }
        }

        /// <summary>
        /// A left-justified value ends at the first fill or terminator character, so a value that
        /// contains the fill character is read only up to that point. A right-justified value loses
        /// its leading fill characters, and a field made only of fill characters becomes "", or
        /// "0" for an integer or real field filled with '0'.
        /// </summary>
        private string TrimFill(string data)
        {
            if (LeftJustified)
            {
                if (FillChar == null && TerminateChar == null)
                {
                    return data;
                }
                int i = 0;
                // Example: with fill ' ', "AB  " gives "AB". With terminator ';' also set, "AB;  "
                // gives "AB".
                for (; i < data.Length; ++i)
                {
                    if (FillChar != null)
                    {
                        if (data[i] == FillChar) break;
                    }
                    if (TerminateChar != null)
                    {
                        if (data[i] == TerminateChar) break;
                    }
                }
                return data.Substring(0, i);
            }
            else
            {
                if (FillChar == null)
                {
                    return data;
                }
                // Example: with fill '0', "00042" gives "42".
                for (int i = 0; i < data.Length; ++i)
                {
                    if (data[i] != FillChar)
                    {
                        return data.Substring(i);
                    }
                }
                return (FillChar == '0' && (type.BaseType == Config.BaseType.INT32 || type.BaseType == Config.BaseType.FLOAT64)) ? "0" : "";
            }
        }

        private double HandleReal(string value)
        {
            // If the value is not fixed-point and the decimal char is '.', use the normal
            // double parser. Otherwise, handle parsing the integer and decimal parts
            // separately and combine once they are the right size.
            if (!FixedReal && (DecimalChar == '.'))
            {
                // Uses the invariant double parser, matching the period written by DoubleToString.
                return Double.Parse(value, CultureInfo.InvariantCulture);
            }
            string decimalDigits;
            string wholeNumber;

            if (FixedReal)
            {
                // Fixed-point example with DecimalDigits 2: "12345" splits into "123" and "45",
                // giving 123 + 45/100 = 123.45.
                int start = Math.Max(0, value.Length - DecimalDigits);
                decimalDigits = value.Substring(start);
                wholeNumber = value.Substring(0, start);
            }
            else
            {
                int decIndex = value.IndexOf(DecimalChar.Value);
                // With DecimalChar ',', "12,5" gives whole "12" and fraction "5", so the result is
                // 12 + 5/10 = 12.5. Text where the separator is missing or comes first is parsed
                // entirely as the whole part.
                if (decIndex > 0)
                {
                    decimalDigits = value.Substring(decIndex + 1);
                    wholeNumber = value.Substring(0, decIndex);
                }
                else
                {
                    decimalDigits = "";
                    wholeNumber = value;
                }
            }
            long decimalVal = 0;
            if (!string.IsNullOrEmpty(decimalDigits))
            {
                decimalVal = long.Parse(decimalDigits, CultureInfo.InvariantCulture);
            }
            double decimalFloat = decimalVal / Math.Pow(10, decimalDigits.Length);

            double wholePart = 0;
            if (!string.IsNullOrEmpty(wholeNumber))
            {
                wholePart = long.Parse(wholeNumber, CultureInfo.InvariantCulture);
            }

            // The sign comes from the text, not from wholePart, so "-0,5" gives -0.5: wholePart is
            // 0, which carries no sign, but the fraction is subtracted because the text starts
            // with '-'.
            return wholeNumber.StartsWith("-", StringComparison.Ordinal) ? wholePart - decimalFloat : wholePart + decimalFloat;
        }

        /// <summary>
        /// Formats a value for output and, for fixed-length fields, fits it to Length. A value
        /// longer than Length throws. A shorter one gets TerminateChar if set, then FillChar
        /// padding on the side opposite the justification.
        /// </summary>
        public string ValToString(object val)
        {
            string result;
            switch(type.BaseType)
            {
                case Config.BaseType.STRING:
                case Config.BaseType.INT32:
                    // The value is used through ToString, so it must be non-null.
                    result = val.ToString();
                    break;

                case Config.BaseType.FLOAT64:
                    // Delimited fields pass int.MaxValue, so the real is never shortened.
                    // Fixed-length fields let DoubleToString shorten toward Length before the
                    // length check below.
                    result = DoubleToString((double)val, Parent.FormatType == AsciiSchemaType.FixedLength ? Length : int.MaxValue);
                    break;

                case Config.BaseType.DATETIME:
                    DateTime dateVal = (DateTime)val;
                    // An empty DateFormat, which is what XML without the attribute gives, produces
                    // the general date and time format.
                    result = dateVal.ToString(DateFormat);
                    break;

                default:
                    throw new MappingException("Unsupported type: " + type.BaseType);
            }

            switch (Parent.FormatType)
            {
                case AsciiSchemaType.FixedLength:
                    if (result.Length > Length)
                    {
                        throw new MappingException("Value " + result + " does not fit in field " + this.Name);
                    }
                    // The terminator is added only when the value is shorter than the field, so it
                    // never pushes the text past Length.
                    if (result.Length < Length)
                    {
                        if (TerminateChar != null)
                        {
                            result += TerminateChar;
                        }
                    }
                    // Example: Length 6, left-justified, fill ' ', terminator ';' and value "AB"
                    // give "AB;   ". Right-justified with fill '0' and no terminator, "42" gives
                    // "000042".
                    string pad = "";
                    int diff = this.Length - result.Length;
                    for (int i = 0; i < diff; ++i)
                    {
                        // A null FillChar concatenates as empty text, so without one the result
                        // stays shorter than Length.
                        pad += FillChar;
                    }
                    if (LeftJustified)
                    {
                        result += pad;
                    }
                    else
                    {
                        result = pad + result;
                    }
                    break;

                case AsciiSchemaType.Delimited:
                    // Delimited values always get the terminator, even when the value is empty.
                    if (TerminateChar != null)
                    {
                        result += TerminateChar;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Writes a real as invariant-culture text. Fixed-point values drop the separator and keep
        /// exactly DecimalDigits fraction digits. Other values may be shortened to maxLength and
        /// have '.' replaced by DecimalChar.
        /// </summary>
        private string DoubleToString(double val, int maxLength)
        {
            if (FixedReal)
            {
                // ToString uses the invariant culture, so the '.' search below finds a period
                // separator.
                string valString = val.ToString(CultureInfo.InvariantCulture);
                int pointIndex = valString.IndexOf('.');
                string decimals = "";
                string integral;
                if (pointIndex > 0)
                {
                    integral = valString.Substring(0, pointIndex);
                    decimals = valString.Substring(pointIndex + 1);
                }
                else
                {
                    integral = valString;
                }
                // Example with DecimalDigits 2: 12.5 becomes "12" + "50" = "1250", which
                // HandleReal reads back as 12.5. 1.239 becomes "123", because extra digits are
                // cut, not rounded.
                if (decimals.Length > DecimalDigits)
                {
                    decimals = decimals.Substring(0, DecimalDigits);
                }
                else
                {
                    while (decimals.Length < DecimalDigits)
                    {
                        decimals = decimals + '0';
                    }
                }
                return integral + decimals;
            }
            else
            {
                string valString = val.ToString(CultureInfo.InvariantCulture);
                int pointIndex = valString.IndexOf('.');
                if (pointIndex > 0)
                {
                    // Shortening happens only when the text has a separator. If the separator sits
                    // before maxLength - 1, the text is cut to maxLength, keeping at least one
                    // fraction digit; otherwise the whole fraction is dropped. Example with
                    // maxLength 6: "123.4567" becomes "123.45" and "12345.67" becomes "12345".
                    if (valString.Length > maxLength)
                    {
                        if (pointIndex < maxLength - 1)
                        {
                            valString = valString.Substring(0, maxLength);
                        }
                        else
                        {
                            valString = valString.Substring(0, pointIndex);
                        }
                    }
                }
                if (DecimalChar != '.')
                {
                    valString = valString.Replace('.', DecimalChar.Value);
                }
                return valString;
            }
        }
    }
}
