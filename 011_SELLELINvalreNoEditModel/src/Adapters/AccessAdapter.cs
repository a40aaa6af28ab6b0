/*
 * Configures a database adapter over an OLE DB file source, either an Access database or an Excel
 * workbook, and turns its settings into a connection string. Settings are read from an XML element
 * in the constructor, written back by Export and copied between adapters by CopySettings.
 * GetConnectionString combines the file kind, file name, workgroup file and inherited credentials.
 * ValidateConnection, GetTables and GetTableSchema each open a fresh connection from that string
 * and hand the work to AccessUtil, while schemas and routines come back as empty lists. The static
 * ExecuteCommand runs one parameterised statement and folds any failure into an EndpointResult and
 * a message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Controls;

using System.Data.OleDb;

using SELLELIN.valreNo.EditModel.UISchemas;
using System.Collections;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Adapters {
    public class AccessAdapter : DbAdapter {
        /// <summary>
        /// Selects the provider and extended properties in GetConnectionString; the two Excel
        /// members also make AccessUtil wrap table and column names in brackets.
        /// </summary>
        public enum FileVersion {
            Access2003, Access2007, Excel2003, Excel2007
        }

        public enum ProxyMessageType { Insert, Update, Select, ValidateConnection, ListTables, EnumerateTable }

        /// <summary>
        /// The reply code of a proxy select; it shares the reply word with EndpointResult.
        /// </summary>
        public enum ResponseType { SelectData = EndpointResult.Success, Fatal = EndpointResult.FatalError }

        private bool useProxy;
        private string proxyHost;
        private int proxyPort;

        private FileVersion dbVersion;
        private string filename;
        /// <summary>
        /// Null until set; the XML constructor replaces it with the attribute value, which is an
        /// empty string when the attribute is absent, and GetConnectionString skips it in both
        /// cases.
        /// </summary>
        private string workgroupFilename = null;

        public override String Type() { return "AccessAdapter"; }

        public bool UseProxy {
            get { return useProxy; }
            set { useProxy = value; }
        }
        public string ProxyHost {
            get { return proxyHost; }
            set { proxyHost = value; }
        }
        public int ProxyPort {
            get { return proxyPort; }
            set { proxyPort = value; }
        }

        /// <summary>
        /// Reports no schema support, which matches GetDBSchemas returning an empty list.
        /// </summary>
        public override bool UsesSchemas {
            get { return false; }
        }

        public FileVersion DBVersion {
            get {
                return dbVersion;
            }
            set {
                dbVersion = value;
            }
        }

        public string Filename {
            get {
                return filename;
            }
            set {
                filename = value;
            }
        }

        public string WorkgroupFilename {
            get {
                return workgroupFilename;
            }
            set {
                workgroupFilename = value;
            }
        }

        public AccessAdapter(Project project)
            : base(project) { }

        public AccessAdapter(Project project, string name)
            : base(project, name) { }

        public AccessAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem) {

            // GetAttribute yields an empty string for a missing attribute, so this one length test
            // rejects both an absent and an empty Filename.
            filename = elem.GetAttribute("Filename");
            if (filename.Length == 0) {
                throw new Exception("Filename is required");
            }

            workgroupFilename = elem.GetAttribute("WorkgroupFilename");
            // Enum.Parse throws when DBVersion is missing or is not a FileVersion name, so a bad
            // element fails construction.
            dbVersion = (FileVersion)Enum.Parse(typeof(FileVersion), elem.GetAttribute("DBVersion"));

            UseProxy = true;
            ProxyHost = elem.GetAttribute("ProxyHost");

            // TryParse leaves proxyPort at 0 when ProxyPort is absent or not an integer instead of
            // throwing; the invariant culture matches the format Export writes.
            int.TryParse(elem.GetAttribute("ProxyPort"), NumberStyles.Integer, CultureInfo.InvariantCulture, out proxyPort);
        }

        public override XmlElement Export(XmlDocument doc) {
            XmlElement res = base.Export(doc);

            res.SetAttribute("Type", Type());
            res.SetAttribute("Filename", filename);
            res.SetAttribute("WorkgroupFilename", workgroupFilename);
            res.SetAttribute("DBVersion", dbVersion.ToString());

            UseProxy = true;
            res.SetAttribute("UseProxy", UseProxy.ToString());
            res.SetAttribute("ProxyHost", ProxyHost);

            // Written with the invariant number format so that the constructor's invariant
            // TryParse reads the same value back.
            res.SetAttribute("ProxyPort", ProxyPort.ToString(CultureInfo.InvariantCulture.NumberFormat));


            return res;
        }

        public override void CopySettings(Adapter adapter) {
            base.CopySettings(adapter);

            // The cast throws InvalidCastException when the source adapter is of another type.
            AccessAdapter otherAdapter = (AccessAdapter)adapter;

            filename = otherAdapter.filename;
            workgroupFilename = otherAdapter.workgroupFilename;
            dbVersion = otherAdapter.dbVersion;

            UseProxy = otherAdapter.UseProxy;
            ProxyHost = otherAdapter.ProxyHost;
            ProxyPort = otherAdapter.ProxyPort;
        }

        /// <summary>
        /// Example: Access2003 with file a.mdb, no workgroup file and Username u gives
        /// Provider=Microsoft.Jet.OLEDB.4.0;Data Source=a.mdb;User Id=u;Password= followed by the
        /// password. Access2007 adds only a database password, and the Excel kinds add extended
        /// properties and no credentials.
        /// </summary>
        public string GetConnectionString() {
            string connStr;
            switch (dbVersion) {
                case FileVersion.Access2003:
                    connStr = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                                    "Data Source=" + filename;

                    if (!string.IsNullOrEmpty(workgroupFilename))
                        connStr += ";Jet OLEDB:System Database=" + workgroupFilename;

                    if (!string.IsNullOrEmpty(Username)) {
                        connStr += ";User Id=" + Username + ";Password=" + Password;
                    }
                    break;
                case FileVersion.Access2007:
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;" +
                                    "Data Source=" + filename;

                    if (!string.IsNullOrEmpty(Password))
                        connStr += ";Jet OLEDB:Database Password=" + Password;
                    break;
                case FileVersion.Excel2003:
                    connStr = "Provider=Microsoft.JET.OLEDB.4.0;" +
                                    "Data Source=" + filename + ";" +
                                    "Extended Properties=Excel 8.0;";
                    break;
                case FileVersion.Excel2007:
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;" +
                                    "Data Source=" + filename + ";" +
                                    "Extended Properties=Excel 8.0;";
                    break;
                // Reached only for a value outside the four named members, such as an integer cast
                // to FileVersion.
                default:
                    throw new Exception("Unknown DBVersion: " + dbVersion.ToString());
            }
            return connStr;
        }

        /// <summary>
        /// Returns a message instead of throwing, because AccessUtil catches failures to open.
        /// </summary>
        public override string ValidateConnection() {
            return AccessUtil.ValidateConnection(GetConnectionString());
        }

        public override IList<string> GetDBSchemas(string dbName) {
            return new List<string>();
        }

        public override IList<DBTableInfo> GetTables(IList<string> schemas) {
            // The using block closes the connection after AccessUtil has read the schema,
            // including when it throws.
            using (OleDbConnection conn = new OleDbConnection(GetConnectionString())) {
                conn.Open();

                return AccessUtil.GetTables(dbVersion, conn);
            }
        }

        public override IList<DBTableInfo> GetRoutines(IList<string> schemas) {
            return new List<DBTableInfo>();
        }

        public override UITableSchema GetTableSchema(DBTableInfo tableInfo) {
            using (OleDbConnection conn = new OleDbConnection(GetConnectionString())) {
                conn.Open();

                return AccessUtil.GetTableSchema(dbVersion, conn, tableInfo);
            }
        }

        /// <summary>
        /// Binds each entry of dbData.Values as a named parameter, in the dictionary's enumeration
        /// order, and runs the statement without reading results. On success it returns Success
        /// with a null message; an OleDbException is classified by HandleOleDbException, and any
        /// other exception yields Error with its message.
        /// </summary>
        public static EndpointResult ExecuteCommand(OleDbConnection conn, DBData dbData, int txTimeout, out string errMsg) {
            try {
                using (OleDbCommand cmd = new OleDbCommand(dbData.SqlCommandStr, conn)) {
                    foreach (string param in dbData.Values.Keys) {
                        object o = dbData.Values[param];
                        // DateTime values are sent as typed date parameters.
                        if (o is DateTime) {
                            cmd.Parameters.Add(param, OleDbType.Date).Value = o;
                            continue;
                        }

                        cmd.Parameters.AddWithValue(param, o);
                    }
                    // CommandTimeout is in seconds, and zero means no limit.
                    cmd.CommandTimeout = txTimeout;

                    cmd.ExecuteNonQuery();
                    errMsg = null;
                    return EndpointResult.Success;
                }
            } catch (OleDbException oe) {
                return HandleOleDbException(oe, out errMsg);
            } catch (Exception e) {
                errMsg = "AccessInsertOperation Exception: " + e.Message;

                return EndpointResult.Error;
            }

        }

        /// <summary>
        /// Puts the error code and message into errMsg, then maps the three listed codes to
        /// ConnectionTimeout and every other code to Error.
        /// </summary>
        public static EndpointResult HandleOleDbException(OleDbException e, out string errMsg) {
            errMsg = String.Format("OleDbException number:{0} - {1}",
                                        e.ErrorCode, e.Message);

            switch (e.ErrorCode) {
                case -2147467259:
                case -2147217887:
                case -2147217865:
                    return EndpointResult.ConnectionTimeout;
                default:
                    return EndpointResult.Error;
            }
        }
    }
}
