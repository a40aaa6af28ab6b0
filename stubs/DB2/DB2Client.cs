// Stand-in for IBM Data Server Provider for .NET (IBM.Data.DB2), which is not served for net48. Only the members the
// schema-import code of EditModel calls. Open() reaches the server named in the connection string
// over TCP and then refuses (the vendor wire protocol is not available here), so every import from
// this database kind fails with a clear message instead of canned data.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace IBM.Data.DB2
{
    public enum DB2Type
    {
        BigInt, Binary, Blob, Char, Clob, Datalink, Date, DbClob, Decimal, DecimalFloat, Double, Float, Graphic, Integer, LongVarBinary, LongVarChar, LongVarGraphic, Numeric, Real, Real370, RowId, SmallInt, Time, Timestamp, VarBinary, VarChar, VarGraphic, Xml
    }

    public class DB2Connection : IDisposable
    {
        public DB2Connection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public ConnectionState State { get; private set; }

        public string Database
        {
            get { string db; DbStandIn.StandInConnection.Parse(ConnectionString).TryGetValue("Database", out db); return db; }
        }

        public string ServerType { get { return null; } }

        public string ServerVersion { get { return null; } }

        public void Open()
        {
            var parts = DbStandIn.StandInConnection.Parse(ConnectionString);
            string host, portStr, server;
            int port = 50000;
            if (parts.TryGetValue("Server", out server))
            {
                int colon = server.IndexOf(':');
                host = colon < 0 ? server : server.Substring(0, colon);
                if (colon >= 0)
                    port = int.Parse(server.Substring(colon + 1));
            }
            else
            {
                parts.TryGetValue("Host", out host);
                if (parts.TryGetValue("Port", out portStr))
                    port = int.Parse(portStr);
            }
            DbStandIn.StandInConnection.Open("IBM Data Server Provider for .NET", host, port);
            State = ConnectionState.Open;
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class DB2Parameter
    {
        public DB2Parameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class DB2ParameterCollection : List<DB2Parameter>
    {
    }

    public class DB2Command : IDisposable
    {
        public DB2Command(string commandText, DB2Connection connection)
        {
            CommandText = commandText;
            Connection = connection;
            Parameters = new DB2ParameterCollection();
        }

        public string CommandText { get; set; }
        public DB2Connection Connection { get; set; }
        public DB2ParameterCollection Parameters { get; private set; }

        /// <summary>
        /// Needs an open connection, which the stand-in never gives.
        /// </summary>
        public DB2DataReader ExecuteReader()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection is not open");
            return new DB2DataReader();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The rows of a query. The stand-in's connection never opens, so a reader holds no rows.
    /// </summary>
    public class DB2DataReader : IDisposable
    {
        public bool Read()
        {
            return false;
        }

        public object this[int ordinal]
        {
            get { throw new InvalidOperationException("No current row"); }
        }

        public object this[string name]
        {
            get { throw new InvalidOperationException("No current row"); }
        }

        public bool IsDBNull(int ordinal)
        {
            throw new InvalidOperationException("No current row");
        }

        public int GetInt32(int ordinal)
        {
            throw new InvalidOperationException("No current row");
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class DB2Exception : Exception
    {
        public DB2Exception(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
