// Stand-in for Oracle Data Provider for .NET (Oracle.ManagedDataAccess.Client), which is not served for net48. Only the members the
// schema-import code of EditModel calls. Open() reaches the server named in the connection string
// over TCP and then refuses (the vendor wire protocol is not available here), so every import from
// this database kind fails with a clear message instead of canned data.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        BFile, Blob, Byte, Char, Clob, Date, Decimal, Double, Int16, Int32, Int64, IntervalDS, IntervalYM, Long, LongRaw, NChar, NClob, NVarchar2, Raw, RefCursor, Single, TimeStamp, TimeStampLTZ, TimeStampTZ, Varchar2, XmlType
    }

    public class OracleConnection : DbStandIn.StandInDbConnection
    {
        public OracleConnection(string connectionString)
            : base(connectionString)
        {
        }

        protected override string Server(Dictionary<string, string> parts, out string host, out int port)
        {
            string source;
            parts.TryGetValue("Data Source", out source);
            Match m = Regex.Match(source ?? "", @"HOST=([^)]+)\).*PORT=(\d+)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                host = m.Groups[1].Value;
                port = int.Parse(m.Groups[2].Value);
            }
            else
            {
                // EZConnect form host[:port][/service]
                string hp = (source ?? "").Split('/')[0];
                int colon = hp.IndexOf(':');
                host = colon < 0 ? hp : hp.Substring(0, colon);
                port = colon < 0 ? 1521 : int.Parse(hp.Substring(colon + 1));
            }
            return "Oracle Data Provider for .NET";
        }
    }

    public class OracleParameter : DbStandIn.StandInParameter
    {
        public OracleParameter(string parameterName, object value)
            : base(parameterName, value)
        {
        }
    }

    public class OracleCommand : DbStandIn.StandInCommand<OracleConnection, OracleParameter, OracleDataReader>
    {
        public OracleCommand(string commandText, OracleConnection connection)
            : base(commandText, connection)
        {
        }

        public bool BindByName { get; set; }
    }

    public class OracleDataReader : DbStandIn.StandInReader
    {
    }
}
