// Stand-in shapes shared by stubs/Oracle and stubs/DB2 (vendor ADO.NET clients that are not served for net48): the
// connection reaches its server through StandInConnection and then refuses, so a command never runs and a reader
// holds no rows. Each client names its own classes after these.
using System;
using System.Collections.Generic;
using System.Data;

namespace DbStandIn
{
    public abstract class StandInDbConnection : IDisposable
    {
        protected StandInDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public ConnectionState State { get; private set; }

        /// <summary>
        /// The product's name and the host and port its connection string names.
        /// </summary>
        protected abstract string Server(Dictionary<string, string> parts, out string host, out int port);

        public void Open()
        {
            string host;
            int port;
            string product = Server(StandInConnection.Parse(ConnectionString), out host, out port);
            StandInConnection.Open(product, host, port);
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

    public class StandInParameter
    {
        public StandInParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class StandInCommand<TConnection, TParameter, TReader> : IDisposable
        where TConnection : StandInDbConnection
        where TReader : StandInReader, new()
    {
        public StandInCommand(string commandText, TConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
            Parameters = new List<TParameter>();
        }

        public string CommandText { get; set; }
        public TConnection Connection { get; set; }
        public List<TParameter> Parameters { get; private set; }

        /// <summary>
        /// Needs an open connection, which the stand-in never gives.
        /// </summary>
        public TReader ExecuteReader()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection is not open");
            return new TReader();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The rows of a query. The stand-in's connection never opens, so a reader holds no rows.
    /// </summary>
    public class StandInReader : IDisposable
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
