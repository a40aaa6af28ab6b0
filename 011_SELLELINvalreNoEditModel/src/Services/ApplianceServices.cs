using System;
using System.Net;
using System.Windows.Threading;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.Services
{
    /// <summary>
    /// Connecting to and disconnecting from an appliance (Appliance, ApplianceImage).
    /// </summary>
    public interface IApplianceConnectionService
    {
        event EventHandler<ConnectedEventArgs> Connected;
        event EventHandler<DisconnectedEventArgs> Disconnected;
        void Connect(string addr, int port, Dispatcher disp);
        void Disconnect();
    }

    /// <summary>
    /// What the screens read from the connected appliance (Appliance).
    /// </summary>
    public interface IApplianceInfoService
    {
        ICommClient Comm { get; }
        Config.Mode Mode { get; set; }
        string ComputerName { get; set; }
        string WorkgroupName { get; set; }
        string Host { get; }
        IPAddress[] IPAddresses { get; }
        event EventHandler<DebugMapEventArgs> DebugMapEvent;
    }
}
