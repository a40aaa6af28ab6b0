using System;
using System.Data.Odbc;
using System.Xml;

using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// Adapter implementation for connecting to an Z DB2 database.
    /// </summary>
    public class zDB2Adapter : DbAdapter
    {

        /// <summary>
        /// Retrieve the type identifier for this adapter.
        /// </summary>
        /// <returns>The string identifier</returns>
        public override string Type()
        {
            return ("zDB2Adapter");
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
        /// Initializes a new instance of the <see cref="zDB2Adapter"/> class.
        /// </summary>
        /// <param name="project">The project.</param>
        public zDB2Adapter(Project project)
            : base(project)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="zDB2Adapter"/> class with the specified name.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        public zDB2Adapter(Project project, string name)
            : base(project, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="zDB2Adapter"/> class based on the
        /// supplied XML element.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="factory">The factory.</param>
        /// <param name="elem">The elem.</param>
        public zDB2Adapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            // Unlike iDB2Adapter, this adapter rejects XML with a missing or empty DBName, because
            // GetAttribute returns "" for an absent attribute.
            this.dbName = elem.GetAttribute("DBName");
            if (this.dbName.Length == 0)
            {
                // The check runs after the base constructor has already run, so a failure here
                // comes after the base part has been read.
                throw new Exception("DBName is required");
            }
            this.options = elem.GetAttribute("Options");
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

            // The cast throws InvalidCastException unless the adapter passed in is a zDB2Adapter.
            zDB2Adapter copy = (zDB2Adapter)adapter;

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
            // Embedded double quotes are not doubled, so a name containing '"' would end the
            // quoted identifier early.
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

        public override char FirstWrapChar()
        {
            return '\"';
        }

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
            // Database is always part of this template, which fits the constructor requiring
            // DBName; placeholders run from {0} host to {6} pool size.
            String sConnectStr = @"Host={0};Port={1};User ID={2};Password={3};Database={4};Connection Timeout={5};Max Pool Size={6}";

            //If no additional options are found, use the default connection string
            if (String.IsNullOrEmpty(options))
            {
                this.connectStr = sConnectStr;
            }
            else
            {
                // Trimming writes back to the options field, so a later Export saves the cleaned
                // value.
                options = options.Trim(); //Remove leading and trailing white space
                options = options.TrimStart(';'); //Remove any leading ';' incase the user entered it, we will handle it
                options = options.TrimEnd(';'); //Remove any trailing ';' incase the user entered it, we will handle it
                // Here the ';' goes before the options and none after, unlike iDB2Adapter; for
                // example "Pooling=true;" becomes "...Max Pool Size={6};Pooling=true".
                this.connectStr = sConnectStr + ";" + options;
            }
            // The seven arguments must line up with {0}..{6} in order; braces inside options must
            // be doubled or Format throws.
            return (String.Format(this.connectStr, this.Host, this.Port, this.Username, this.Password, this.DBName, this.ConnectionTimeout, SystemLimits.Instance.zDB2MaxPoolSize));

        }

        /// <summary>
        /// Segments are split on ';'. The template writes "Password=" with no leading space, so the
        /// " Password=********" mask adds one after the ';'.
        /// </summary>
        private String PrivateConnectionString(String connectionString)
        {
            string privateConnectionString = connectionString;
            //if we need to make our private, we will always need to hide the password first
            if (privateConnectionString.Contains("Password="))
            {
                char[] delims = { ';' };
                string[] parts = privateConnectionString.Split(delims);

                for (int i = 0; i < parts.Length; ++i)
                {
                    if (parts[i].Contains("Password="))
                    {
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
        /// Get the schema names for this db as a list of strings.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.IList<string> GetDBSchemas(string dbName)
        {
            return new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Get the tables for this db as a list of strings.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.IList<DBTableInfo> GetTables(System.Collections.Generic.IList<string> schemas)
        {
            return new System.Collections.Generic.List<DBTableInfo>();
        }

        /// <summary>
        /// Get the stored procedures for this db as a list of strings.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.IList<DBTableInfo> GetRoutines(System.Collections.Generic.IList<string> schemas)
        {
            return new System.Collections.Generic.List<DBTableInfo>();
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
        /// Returns the corresponding DataType for the given zDB2 type.
        /// </summary>
        public static DataType TypeNameToDataType(string type, string length)
        {
            switch (type.ToUpper())
            {
                case "BIGINT":
                    return DataType.INT64;
                case "FLOAT":
                    // For FLOAT the byte length picks the width: "4" maps to FLOAT32, while "8",
                    // null or any other value maps to FLOAT64.
                    switch (length)
                    {
                        case "4":
                            return DataType.FLOAT32;
                        case "8":
                        default:
                            return DataType.FLOAT64;
                    }
                case "INTEGER":
                    return DataType.INT32;
                case "SMALLINT":
                    return DataType.INT16;
                case "VARCHAR":
                case "LONGVAR":
                case "CHAR":
                case "CLOB":
                case "DBCLOB":
                    return DataType.STRING;
                // The spelling "TIMESTMP" is what is matched here; a type name of "TIMESTAMP" or
                // "DATE" falls through to INCOMPATIBLE_TYPE.
                case "TIMESTMP":
                    return DataType.DATETIME;
                case "BINARY":
                case "VARBIN":
                case "VARBINARY":
                case "BLOB":
                    return DataType.BLOB;
                case "DECIMAL":
                    return DataType.DECIMAL;
                case "XML":
                    return new DataType(Config.BaseType.XML);
                //NOT SUPPORTED
                case "VARGRAPHIC":
                default:
                    return new DataType(Config.BaseType.INCOMPATIBLE_TYPE);
            }
        }


        #endregion

        #region Instance Variables

        /// <summary>
        /// The name of the database to connect to.
        /// </summary>
        private string dbName;

        /// <summary>
        /// Additional connection options
        /// </summary>
        private string options;

        /// <summary>
        /// The generated connection string
        /// </summary>
        private string connectStr;

        #endregion
    }

}
