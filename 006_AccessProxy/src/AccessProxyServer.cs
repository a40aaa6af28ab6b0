/*
 * Runs a TCP proxy that takes requests from appliances and runs them against Access databases over
 * OLE DB, writing each reply back on the same socket. Main must call LoadConfig first, because the
 * port, timeout and address list are static fields that LoadConfig fills. AllowConnection screens
 * each new socket by version string and, optionally, by client address. After that, each
 * ReadMessage call reads one whole request in ProcessMessage, then takes a single static lock
 * shared by all connections, opens the database and dispatches to a handler. Failures come back to
 * the client as a text message.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;  // for Application.ProductVersion
using System.Security;

namespace AccessProxy
{
    public class AccessProxyServer : AbstractCommServer
    {
        public static int ListenPort;  // updated in LoadConfig()
        public static int DbTimeoutMs; // updated in LoadConfig()
        /// <summary>
        /// Defaults to true, so addresses are checked unless config.xml sets a non-empty
        /// CheckAddresses attribute that parses to false.
        /// </summary>
        public static bool checkAddresses = true;
        /// <summary>
        /// LoadConfig fills this list. AllowConnection compares each entry with the host part of
        /// the client's remote endpoint.
        /// </summary>
        public static List<String> ApplianceAddresses = new List<string>();

        public AccessProxyServer(int listenPort)
            : base("AccessProxyServer", listenPort)
        {
            Console.WriteLine("Listening for connection on port " + listenPort + "...");
        }

        public override AbstractClientConnection CreateConnection(Socket socket, ManualResetEvent terminateEvent)
        {
            return new AccessProxyServerClientConnection(socket, this, terminateEvent);
        }

        /// <summary>
        /// The client must send its version string before anything else, because that read happens
        /// here before any request is parsed. A false result rejects the connection.
        /// </summary>
        public override bool AllowConnection(Socket socket)
        {
            string remoteEndPoint = socket.RemoteEndPoint.ToString();
            Console.WriteLine("Connection received from " + remoteEndPoint);

            // Version check
            string version = Util.ReadString(socket);
            // The match must be exact. Any difference in the version text, even a trailing space,
            // rejects the client.
            if (version != Application.ProductVersion)
            {
                Console.WriteLine("Version mismatch: Proxy version=" + Application.ProductVersion + ", Appliance version=" + version);
                return false;
            }
            else if (checkAddresses)
            {
                string[] elements = remoteEndPoint.Split(':');
                if (!ApplianceAddresses.Contains(elements[0]))
                {
                    Console.WriteLine("Client not allowed - closing connection");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replies are written synchronously from ReadMessage, so no write thread is requested.
        /// </summary>
        public override bool NeedsReadThread { get { return true; } }
        public override bool NeedsWriteThread { get { return false; } }

        /// <summary>
        /// Any failure here ends the process with exit code -1. That includes a missing file or
        /// malformed XML. It also includes a missing ListenPort or DbTimeout: GetAttribute then
        /// returns an empty string, and int.Parse throws.
        /// </summary>
        private static void LoadConfig()
        {
            try
            {
                XmlDocument config = new XmlDocument();
                config.Load("config.xml");
                XmlElement ap = config.DocumentElement;
                ListenPort = int.Parse(ap.GetAttribute("ListenPort"));
                DbTimeoutMs = int.Parse(ap.GetAttribute("DbTimeout"));

                string strCheckAddresses = ap.GetAttribute("CheckAddresses");
                if(!String.IsNullOrEmpty(strCheckAddresses))
                {
                    checkAddresses = bool.Parse(strCheckAddresses);
                }

                // Each Appliance child of the root element adds its Address. A missing attribute
                // adds an empty string, and duplicates do no harm to Contains.
                foreach (XmlElement appliance in ap.SelectNodes("Appliance"))
                {
                    ApplianceAddresses.Add(appliance.GetAttribute("Address"));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception loading config.xml: " + ex.Message);
                Environment.Exit(-1);
            }
        }

        static void Main(string[] args)
        {
            LoadConfig();
            new AccessProxyServer(AccessProxyServer.ListenPort);
        }
    }

    public class AccessProxyServerClientConnection : AbstractClientConnection
    {
        //AccessProxyServerClientConnection objects are created by the server (AccessProxyServer) upon listening connection
        //This class handles sending of data to, and recieving data from the client (AccessProxy)

        private static object theLock = new object();
        private AccessProxyServer apServer;

        public AccessProxyServerClientConnection(Socket socket, AccessProxyServer server, ManualResetEvent terminateEvent)
            : base(socket, server, terminateEvent)
        {
            //This class is used to do the work once a new connection has been made. In this case parsing the data recieved from the client.
            this.apServer = server;
        }

        /// <summary>
        /// This function does the bulk of the work. It decodes the message data and calls the appropriate method to handle the request
        /// </summary>
        public override bool ReadMessage()
        {
            string errMsg;
            // ReadMessage always returns true, whatever the outcome. It writes errMsg only for
            // error results, after anything the handler has already written.
            EndpointResult result = ProcessMessage(this.socket, out errMsg);
            if (result == EndpointResult.FatalError || result == EndpointResult.NonFatalError)
            {
                Util.WriteString(socket, errMsg);
                Console.WriteLine(errMsg);
            }
            return true;
        }

        private EndpointResult ProcessMessage(Socket socket, out string errMsg)
        {
            // Every request starts with a uint operation code and a connection string. ListTables
            // adds a uint file version. EnumerateTable adds a version and an XML table
            // description. Insert and Update add one length-prefixed serialized DBData. Select
            // adds a command string, a uint row limit, then two length-prefixed serialized blobs.
            AccessAdapter.ProxyMessageType opType = (AccessAdapter.ProxyMessageType)Util.ReadUint(socket);
            string connStr = Util.ReadString(socket);
            // This default only matters for operations that send no version of their own.
            AccessAdapter.FileVersion dbVersion = AccessAdapter.FileVersion.Access2003;
            DBTableInfo tableInfo = null;
            DBData dbData = null;
            String selCmdStr = null;
            int maxRows = 0;
            SelectData selData = null;
            List<BaseType> types = null;
            // All request data is read from the socket here, before the lock is taken. A slow
            // sender therefore does not hold up other connections' database work.
            switch (opType)
            {
                case AccessAdapter.ProxyMessageType.ListTables:
                    dbVersion = (AccessAdapter.FileVersion)Util.ReadUint(socket);
                    break;
                case AccessAdapter.ProxyMessageType.EnumerateTable:
                    dbVersion = (AccessAdapter.FileVersion)Util.ReadUint(socket);
                    string xml = Util.ReadString(socket);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(new System.IO.StringReader(xml));
                    tableInfo = new DBTableInfo(doc.DocumentElement);
                    break;
                case AccessAdapter.ProxyMessageType.Update:
                case AccessAdapter.ProxyMessageType.Insert:
                    int nBytes = (int)Util.ReadUint(socket);
                    byte[] bData = new byte[nBytes];
                    Util.ReadBytes(socket, bData);
                    dbData = (DBData)ObjectByteArrayConverter.ByteArrayToObj(bData);
                    break;
                case AccessAdapter.ProxyMessageType.Select:
                    selCmdStr = Util.ReadString(socket);
                    maxRows = (int)Util.ReadUint(socket);
                    nBytes = (int)Util.ReadUint(socket);
                    bData = new byte[nBytes];
                    Util.ReadBytes(socket, bData);
                    selData = (SelectData)ObjectByteArrayConverter.ByteArrayToObj(bData);
                    nBytes = (int)Util.ReadUint(socket);
                    bData = new byte[nBytes];
                    Util.ReadBytes(socket, bData);
                    types = (List<BaseType>)ObjectByteArrayConverter.ByteArrayToObj(bData);
                    break;
            }
            // The lock is static, so at most one request runs its database work at a time across
            // all connections.
            lock (theLock)
            {
                // This path returns Success even when the string it wrote is an error text. As a
                // result, ReadMessage writes nothing more.
                if (opType == AccessAdapter.ProxyMessageType.ValidateConnection)
                {
                    string sFileVersion = AccessUtil.ValidateConnection(connStr);
                    Util.WriteString(socket, sFileVersion);  // either the file version or an error
                    errMsg = null;
                    return EndpointResult.Success;
                }

                // The using block disposes the connection on every return path below, including
                // after a failed Open.
                using (OleDbConnection conn = NewOleDbConnection(connStr, out errMsg))
                {
                    // errMsg was already set by NewOleDbConnection.
                    if (conn == null)
                        return EndpointResult.NonFatalError;
                    try { conn.Open(); }
                    catch(OleDbException ex)
                    {
                        errMsg = "Access connection failed (" + ex.ErrorCode + "): " + ex.Message;
                        return EndpointResult.NonFatalError;  // indicate something is wrong with the config...user should retry
                    }
                    catch(Exception ex)
                    {
                        errMsg = "Access connection failed: " + ex.Message;
                        return EndpointResult.NonFatalError;  // indicate something is wrong with the config...user should retry
                    }
                    switch (opType)
                    {
                        case AccessAdapter.ProxyMessageType.ListTables:
                            ListTables(socket, dbVersion, conn);
                            errMsg = null;
                            return EndpointResult.Success;
                        case AccessAdapter.ProxyMessageType.EnumerateTable:
                            EnumerateTable(socket, dbVersion, conn, tableInfo);
                            errMsg = null;
                            return EndpointResult.Success;
                        case AccessAdapter.ProxyMessageType.Update:
                        case AccessAdapter.ProxyMessageType.Insert:
                            return ExecuteCommand(socket, conn, dbData, out errMsg);
                        case AccessAdapter.ProxyMessageType.Select:
                            return DoSelect(socket, conn, selCmdStr, selData, maxRows, types, out errMsg);
                        // An unknown code skips the first switch and reaches this point only after
                        // a connection has opened. It ends as FatalError.
                        default:
                            errMsg = "Unknown operation: " + opType;
                            return EndpointResult.FatalError;
                    }
                }
            }
        }


        /// <summary>
        /// Mono has no OLE DB: its OleDbConnection constructor throws NotImplementedException, which
        /// is answered like a connection that fails to open (null and the message).
        /// </summary>
        private static OleDbConnection NewOleDbConnection(string connStr, out string errMsg)
        {
            try
            {
                errMsg = null;
                return new OleDbConnection(connStr);
            }
            catch (Exception ex)
            {
                errMsg = "Access connection failed: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// The client receives the result code as a uint. On an error result, ReadMessage then
        /// sends errMsg as a string after it.
        /// </summary>
        private EndpointResult ExecuteCommand(Socket socket, OleDbConnection conn, DBData dbData, out string errMsg)
        {
            EndpointResult result = AccessAdapter.ExecuteCommand(conn, dbData, AccessProxyServer.DbTimeoutMs, out errMsg);

            //Send result back to client
            Util.WriteUint(socket, (uint)result);

            return result;
        }     

        private void ListTables(Socket socket, AccessAdapter.FileVersion dbVersion, OleDbConnection conn)
        {
            IList<DBTableInfo> tables = AccessUtil.GetTables(dbVersion, conn);
            // Only tables are sent. The routines list is always empty.
            CommandResponse cr = new ListTablesAndRoutinesResponse(0, tables, new List<DBTableInfo>());
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(cr.Export(doc));
            Util.WriteString(socket, doc.OuterXml);
        }

        private void EnumerateTable(Socket socket, AccessAdapter.FileVersion dbVersion, OleDbConnection conn, DBTableInfo tableInfo)
        {
            UITableSchema schema = AccessUtil.GetTableSchema(dbVersion, conn, tableInfo);
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(schema.Export(doc));
            Util.WriteString(socket, doc.OuterXml);
        }


        /// <summary>
        /// On success the reply is a SelectData response type, then the byte length, then the
        /// serialized SelectData. An OleDbException sends the code chosen by HandleOleDbException
        /// instead. Any other exception sends Fatal, and ReadMessage then follows either code with
        /// the error text.
        /// </summary>
        private EndpointResult DoSelect(Socket socket, OleDbConnection conn, string cmdStr, SelectData selData, int maxRows, List<BaseType> types, out string errMsg) 
        {
            try
            {
                using (OleDbCommand cmd = new OleDbCommand(cmdStr, conn))
                {
                    cmd.CommandTimeout = AccessProxyServer.DbTimeoutMs;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        // Read is called before the limit is tested, so once the limit is reached
                        // one more row is fetched and dropped. With maxRows 0, no rows are added.
                        while (reader.Read() && (selData.NumRows < maxRows))
                        {
                            // Column i is read with types[i]. The types list must therefore match
                            // the selected columns in order, one entry per column.
                            for (int i = 0; i < types.Count; i++)
                                selData.AddData(i, GetData(reader, i, types[i]));
                        }
                        Util.WriteUint(socket, (uint)AccessAdapter.ResponseType.SelectData);
                        byte[] bData = ObjectByteArrayConverter.ObjToByteArray(selData);
                        Util.WriteUint(socket, (uint)bData.Length);
                        socket.Send(bData);
                        errMsg = null;
                        return EndpointResult.Success;
                    }
                }
            }
            catch (OleDbException ex)
            {
                EndpointResult result = AccessAdapter.HandleOleDbException(ex, out errMsg);
                Util.WriteUint(socket, (uint)result);
                return result;
            }
            catch (Exception ex)
            {
                Util.WriteUint(socket, (uint)AccessAdapter.ResponseType.Fatal);
                errMsg = "AccessSelectOperation Exception: " + ex.Message;
                return EndpointResult.FatalError;
            }
        }

        /// <summary>
        /// A database null makes these typed getters throw. So does a type mismatch, or a type
        /// outside the five handled here. DoSelect catches all of these as a fatal select error.
        /// </summary>
        private object GetData(System.Data.Common.DbDataReader reader, int col, BaseType type)
        {
            switch (type)
            {
                case BaseType.BOOL:
                    return reader.GetBoolean(col);
                case BaseType.INT32:
                    return reader.GetInt32(col);
                case BaseType.FLOAT64:
                    return reader.GetDouble(col);
                case BaseType.STRING:
                    return reader.GetString(col);
                case BaseType.DATETIME:
                    return reader.GetDateTime(col);
                default:
                    throw new Exception("Unsupported type: " + type);
            }
        }

        /// <summary>
        /// This throws NotSupportedException, in line with NeedsWriteThread returning false.
        /// </summary>
        public override bool WriteMessage()
        {
            //You will never call this function
            throw new NotSupportedException();
        }
    }
}
