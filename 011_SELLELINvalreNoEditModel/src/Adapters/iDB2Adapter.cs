using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Text;
using System.Xml;

using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{

    /// <summary>
    /// Adapter implementation for connecting to an iSeries DB2 database.
    /// This class is used for basic arch design and not used for actual editing.
    /// </summary>
    public class iDB2Adapter : DbAdapter
    {

        /// <summary>
        /// Retrieve the type identifier for this adapter.
        /// </summary>
        /// <returns>The string identifier</returns>
        public override string Type()
        {
            return ("iDB2Adapter");
        }

        #region Members

        /// <summary>
        /// Gets or sets the DB name. <b>Required.</b>
        /// </summary>
        /// <value>The name of the database.</value>
        public string DBName
        {
            get
            {
                return (this.dbName);
            }
            set
            {
                this.dbName = value;
            }
        }

        /// <summary>
        /// Gets or sets the options. This should not include DataSource, UserID, Password, Database.
        /// </summary>
        /// <value>The options.</value>
        public string Options
        {
            get
            {
                return (this.options);
            }
            set
            {
                this.options = value;
            }
        }

        public string ConnectStr
        {
            get { return connectStr; }
            set { connectStr = value; }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="iDB2Adapter"/> class.
        /// </summary>
        /// <param name="project">The project.</param>
        public iDB2Adapter(Project project)
            : base(project)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="iDB2Adapter"/> class with the specified name.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        public iDB2Adapter(Project project, string name)
            : base(project, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="iDB2Adapter"/> class based on the
        /// supplied XML element.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="factory">The factory.</param>
        /// <param name="elem">The elem.</param>
        public iDB2Adapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            // GetAttribute returns an empty string for a missing attribute, so older XML without
            // DBName or Options loads with empty values rather than null, and no DBName check is
            // made here.
            dbName = elem.GetAttribute("DBName");
            options = elem.GetAttribute("Options");
        }

        #endregion

        #region DbAdapter Members

        /// <summary>
        /// Export this Adapter into XML format for persistance.
        /// </summary>
        /// <param name="doc">The XML document that this object should be in.</param>
        /// <returns>The XML element describing this Adapter</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement retVal = base.Export(doc);

            // The Type attribute holds the identifier returned by Type(), so it has to stay in
            // step with that string for an exported element to map back to this adapter.
            retVal.SetAttribute("Type", this.Type());
            retVal.SetAttribute("DBName", this.dbName);
            retVal.SetAttribute("Options", this.options);

            return (retVal);
        }


        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);

            // The cast throws InvalidCastException unless the adapter passed in is an iDB2Adapter,
            // so callers may only copy between adapters of the same kind.
            iDB2Adapter copy = (iDB2Adapter)adapter;

            this.dbName = copy.dbName;
            this.options = copy.options;
        }

        /// <summary>
        /// A db data query name must be wrapped on query calls. Implementation is db dependent.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override string WrapName(string name)
        {
            // Embedded double quotes in the name are not doubled, so the name is expected to
            // contain none; for example "ORDERS" becomes "\"ORDERS\"".
            return ("\"" + name + "\"");
        }

        /// <summary>
        /// Tells whether or not the db wraps query names.
        /// </summary>
        /// <returns></returns>
        public override bool IsNameWrapped()
        {
            return true;
        }

        /// <summary>
        /// This must stay the same character WrapName puts at the start of a name.
        /// </summary>
        public override char FirstWrapChar()
        {
            return '\"';
        }

        /// <summary>
        /// This must stay the same character WrapName puts at the end of a name.
        /// </summary>
        public override char LastWrapChar()
        {
            return '\"';
        }

        /// <summary>
        /// Gets the connection string. This should be updated any time any of the connection properties
        /// are updated.
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {

            //hostName=IPAddress
            //_username=iSeries userId
            string sConnectStr = @"DataSource={0}; UserID={1}; Password={2}; ConnectionTimeout={3}; MaximumPoolSize={4}; CheckConnectionOnOpen=true;";
            // Database is optional here: with an empty DBName the clause is left out entirely
            // instead of being written as "Database=;".
            if (!String.IsNullOrEmpty(DBName))
            {
                sConnectStr += " Database=" + DBName + ";";
            }

            //If no additional options are found, use the default connection string
            if (String.IsNullOrEmpty(options))
            {
                // connectStr keeps the unformatted template with its {0}..{4} placeholders; only
                // the returned value has the real host, user and password filled in.
                this.connectStr = sConnectStr;
            }
            else
            {
                // Trimming writes back to the options field, so a later Export saves the cleaned
                // value. For example "  ;Naming=sql;; " becomes "Naming=sql" and the string ends
                // in " Naming=sql;".
                options = options.Trim(); //Remove leading and trailing white space
                options = options.TrimStart(';'); //Remove any leading ';' incase the user entered it, we will handle it
                options = options.TrimEnd(';'); //Remove any trailing ';' incase the user entered it, we will handle it
                // Options are appended after the template and go through String.Format too, so a
                // literal '{' or '}' in them must be doubled or Format throws FormatException.
                this.connectStr = sConnectStr + " " + options + ";";
            }
            // Placeholder order is host, user name, password, timeout, pool size, which must match
            // {0}..{4} in the template above.
            return (String.Format(this.connectStr, this.Host, this.Username, this.Password, this.ConnectionTimeout, SystemLimits.Instance.iDB2MaxPoolSize));

        }

        /// <summary>
        /// Returns a copy of the string with every "Password=..." segment swapped for a fixed mask,
        /// so the real length of the password never shows.
        /// </summary>
        private String PrivateConnectionString(String connectionString)
        {
            string privateConnectionString = connectionString;
            //if we need to make our private, we will always need to hide the password first
            if (privateConnectionString.Contains("Password="))
            {
                char[] delims = { ';' };
                // Splitting on ';' gives whole key/value segments, so the mask replaces the full
                // value up to the next separator, not only the key.
                string[] parts = privateConnectionString.Split(delims);

                for (int i = 0; i < parts.Length; ++i)
                {
                    if (parts[i].Contains("Password="))
                    {
                        // Replace hits every occurrence of the segment text, and the mask carries
                        // a leading space that matches the "; Password=" spacing of the template.
                        privateConnectionString = privateConnectionString.Replace(parts[i], " Password=********");
                    }
                }
            }

            return privateConnectionString;
        }

        /// <summary>
        /// Validates the component properties. Returns a message if the connection is invalid.
        /// </summary>
        /// <returns></returns>
        public override String ValidateConnection()
        {
            return String.Empty;
        }

        /// <summary>
        /// To put together a standardized error message for iDB2 exceptions.
        /// Any parameters that are empty or null will be skipped.
        /// If there is no base message, then just use the aux, then error code, else we
        /// don't have anything.
        /// </summary>
        /// <param name="basemsg"></param>
        /// <param name="auxmsg"></param>
        /// <param name="code"></param>
        /// <param name="count"></param>
        /// <param name="sqlstate"></param>
        /// <param name="msgcode"></param>
        /// <param name="msg"></param>
        /// <param name="details"></param>
        /// <param name="src"></param>
        /// <param name="type"></param>
        /// <param name="trc"></param>
        /// <returns></returns>
        private string CommonErrorBuilder(string basemsg, string auxmsg, string code, string count, string sqlstate, string msgcode, string msg,
            string details, string src, string type, string trc)
        {
            // basemsg always goes inside the parentheses, even when empty; the fields after auxmsg
            // are added whatever their value, so empty ones show as blank lines.
            StringBuilder sbld = new StringBuilder("iDB2 connection failed (" + basemsg + ").");
            if (!String.IsNullOrEmpty(auxmsg))
            {
                sbld.Append(auxmsg);
            }
            // auxmsg is appended right after the closing period without a separator, so any
            // spacing has to come from the caller.
            sbld.Append("\n" +
                   "ErrorCode: " + code +
                 "\nError count: " + count +
                 "\nSqlState: " + sqlstate +
                 "\nMessageCode: " + msgcode +
                 "\nMessage: " + msg +
                 "\nMessageDetails: " + details +
                 "\nSource: " + src +
                 "\nException type: " + type +
                 "\nStack trace:" + trc);

            return sbld.ToString();
        }

        /// <summary>
        /// Get the schema names for this db as a list of strings.
        /// </summary>
        /// <returns></returns>
        public override IList<string> GetDBSchemas(string dbName)
        {
            return new List<string>();
        }

        /// <summary>
        /// Get the tables for this db as a list of strings.
        /// </summary>
        /// <returns></returns>
        public override IList<DBTableInfo> GetTables(IList<string> schemas)
        {
            return new List<DBTableInfo>();
        }

        /// <summary>
        /// Get the procedures for this db as a list of strings.
        /// </summary>
        /// <returns></returns>
        public override IList<DBTableInfo> GetRoutines(IList<string> schemas)
        {
            return new List<DBTableInfo>();
        }

        public override UITableSchema GetTableSchema(DBTableInfo tableInfo)
        {
            return new UITableSchema();
        }

        /// <summary>
        /// Get the prototype schema for this DbAdapter in the specified schema and
        /// table or procedure.
        /// </summary>
        /// <param name="info">The table or procedure info</param>
        /// <returns></returns>
        public override UIPrototypeSchema GetPrototypeSchema(DBTableInfo info)
        {
            return new UIPrototypeSchema();
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Returns the corresponding DataType for the given iSeries type.
        /// </summary>
        public static DataType TypeNameToDataType(string type)
        {
            // ToUpper makes the match case-insensitive; a null type throws NullReferenceException
            // before any case is tried.
            switch (type.ToUpper())
            {
                case "BIGINT":
                    return DataType.INT64;
                case "DOUBLE":
                case "FLOAT":
                case "DOUBLE PRECISION":
                    return DataType.FLOAT64;
                case "INT":
                case "INTEGER":
                    return DataType.INT32;
                case "REAL":
                    return DataType.FLOAT32;
                case "SMALLINT":
                    return DataType.INT16;
                case "DATE":
                case "TIME":
                case "TIMESTAMP":
                    return DataType.DATETIME;
                case "VARCHAR":
                case "CHAR":
                case "CLOB":
                case "CHARACTER":
                case "CHAR VARYING":
                case "LONG VARCHAR":
                case "CHAR FOR BIT DATA":
                case "CHARACTER VARYING":
                case "CHARACTER FOR BIT DATA":
                case "CHARACTER LARGE OBJECT":
                case "LONG VARCHAR FOR BIT DATA":
                case "VARCHAR FOR BIT DATA":
                case "CHAR VARYING FOR BIT DATA":
                case "CHARACTER VARYING FOR BIT DATA":
                    return DataType.STRING;
                case "BLOB":
                case "BINARY LARGE OBJECT":
                    return DataType.BLOB;
                case "DEC":
                case "DECIMAL":
                case "NUM":
                case "NUMERIC":
                    return DataType.DECIMAL;
                
                //NOT SUPPORTED
                case "NATIONAL CHARACTER":
                case "NATIONAL CHARACTER VARYING":
                case "NATIONAL CHARACTER LARGE OBJECT":
                case "DOUBLE-BYTE CHARACTER LARGE OBJECT":
                case "VARGRAPHIC":
                case "LONG VARGRAPHIC":
                default:
                    return new DataType(Config.BaseType.INCOMPATIBLE_TYPE);
            }
        }

        #endregion

        #region Instance Variables

        /// <summary>
        /// The name of the database to connect to.
        /// </summary>
        string dbName;

        /// <summary>
        /// Additional connection options
        /// </summary>
        string options;

        /// <summary>
        /// The generated connection string
        /// </summary>
        string connectStr;

        #endregion
    }

}
