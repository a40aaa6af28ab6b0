// Stand-in for Oracle Data Provider for .NET (Oracle.ManagedDataAccess.Client), which is not served for net48. Only the members the
// schema-import code of EditModel calls. Open() reaches the server named in the connection string
// over TCP and then refuses (the vendor wire protocol is not available here), so every import from
// this database kind fails with a clear message instead of canned data.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        BFile, Blob, Byte, Char, Clob, Date, Decimal, Double, Int16, Int32, Int64, IntervalDS, IntervalYM, Long, LongRaw, NChar, NClob, NVarchar2, Raw, RefCursor, Single, TimeStamp, TimeStampLTZ, TimeStampTZ, Varchar2, XmlType
    }

    public class OracleConnection : IDisposable
    {
        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public ConnectionState State { get; private set; }

        public void Open()
        {
            var parts = DbStandIn.StandInConnection.Parse(ConnectionString);
            string source;
            parts.TryGetValue("Data Source", out source);
            Match m = Regex.Match(source ?? "", @"HOST=([^)]+)\).*PORT=(\d+)", RegexOptions.IgnoreCase);
            string host;
            int port;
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
            DbStandIn.StandInConnection.Open("Oracle Data Provider for .NET", host, port);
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

    public class OracleParameter
    {
        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
    }

    public class OracleCommand : IDisposable
    {
        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
            Parameters = new OracleParameterCollection();
        }

        public string CommandText { get; set; }
        public bool BindByName { get; set; }
        public OracleConnection Connection { get; set; }
        public OracleParameterCollection Parameters { get; private set; }

        /// <summary>
        /// Needs an open connection, which the stand-in never gives.
        /// </summary>
        public OracleDataReader ExecuteReader()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection is not open");
            return new OracleDataReader();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The rows of a query. The stand-in's connection never opens, so a reader holds no rows.
    /// </summary>
    public class OracleDataReader : IDisposable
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
}
