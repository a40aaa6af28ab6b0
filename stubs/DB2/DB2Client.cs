// Stand-in for IBM Data Server Provider for .NET (IBM.Data.DB2), which is not served for net48. Only the members the
// schema-import code of EditModel calls. Open() reaches the server named in the connection string
// over TCP and then refuses (the vendor wire protocol is not available here), so every import from
// this database kind fails with a clear message instead of canned data.
using System;
using System.Collections.Generic;

namespace IBM.Data.DB2
{
    public enum DB2Type
    {
        BigInt, Binary, Blob, Char, Clob, Datalink, Date, DbClob, Decimal, DecimalFloat, Double, Float, Graphic, Integer, LongVarBinary, LongVarChar, LongVarGraphic, Numeric, Real, Real370, RowId, SmallInt, Time, Timestamp, VarBinary, VarChar, VarGraphic, Xml
    }

    public class DB2Connection : DbStandIn.StandInDbConnection
    {
        public DB2Connection(string connectionString)
            : base(connectionString)
        {
        }

        public string Database
        {
            get { string db; DbStandIn.StandInConnection.Parse(ConnectionString).TryGetValue("Database", out db); return db; }
        }

        public string ServerType { get { return null; } }

        public string ServerVersion { get { return null; } }

        protected override string Server(Dictionary<string, string> parts, out string host, out int port)
        {
            string portStr, server;
            port = 50000;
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
            return "IBM Data Server Provider for .NET";
        }
    }

    public class DB2Parameter : DbStandIn.StandInParameter
    {
        public DB2Parameter(string parameterName, object value)
            : base(parameterName, value)
        {
        }
    }

    public class DB2Command : DbStandIn.StandInCommand<DB2Connection, DB2Parameter, DB2DataReader>
    {
        public DB2Command(string commandText, DB2Connection connection)
            : base(commandText, connection)
        {
        }
    }

    public class DB2DataReader : DbStandIn.StandInReader
    {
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
