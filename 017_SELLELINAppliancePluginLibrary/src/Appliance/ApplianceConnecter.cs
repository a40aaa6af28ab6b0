/*
 * Defines the outcome objects for connecting to and loading an appliance, plus EventArgs classes
 * that carry them. Each outcome pairs an enum Type with a free-form Message. A LoadResult can wrap
 * the ConnectResult that stopped a load.
 */
using System;
using System.Windows;
using SELLELIN.valreNo.CommBase;
using System.Net.Sockets;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    public class ConnectResultEventArgs : EventArgs
    {
        public ConnectResult Result { get; private set; }
        public ConnectResultEventArgs(ConnectResult result)
        {
            Result = result;
        }
    }

    public class ConnectResult
    {
        public enum Result { AlreadyConnected, DNSResolutionFailed, OpenSocketFailed, GetApplianceInfoFailed, TimedOut, Success, Cancelled };

        public ConnectResult.Result Type { get; private set; }
        public String Message { set; get; }

        public ConnectResult(ConnectResult.Result type)
        {
            Type = type;
        }

        public bool Successful
        {
            // AlreadyConnected counts as success alongside Success; every other value, including
            // Cancelled, is a failure.
            get { return Type == Result.AlreadyConnected || Type == Result.Success; }
        }
    }

    public class LoadResultEventArgs : EventArgs
    {
        public LoadResult Result { get; private set; }
        public LoadResultEventArgs(LoadResult result)
        {
            Result = result;
        }
    }

    public class LoadResult
    {
        public enum Result { AlreadyLoaded, UpdatingManager, NoCredentials, LoadFailed, LoginFailed, ConnectFailed, NoPlugin, Success, Cancelled };

        public ConnectResult Connection { get; private set; }
        public LoadResult.Result Type { get; private set; }
        public String Message { set; get; }

        /// <summary>
        /// Always sets Type to ConnectFailed, whatever connectErr.Type is, and prefixes the
        /// message, so "timeout" becomes "Failed to connect: timeout". connectErr must not be null,
        /// because its Message is read.
        /// </summary>
        public LoadResult(ConnectResult connectErr)
        {
            Connection = connectErr;
            Type = Result.ConnectFailed;
            Message = String.Format("Failed to connect: {0}", connectErr.Message);
        }

        /// <summary>
        /// Leaves Connection and Message null unless Message is set afterwards.
        /// </summary>
        public LoadResult(LoadResult.Result type)
        {
            Type = type;
        }

        public bool Successful
        {
            // AlreadyLoaded and Success are the only successful outcomes.
            get { return Type == Result.AlreadyLoaded || Type == Result.Success; }
        }
    }
}
