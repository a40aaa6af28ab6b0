/*
 * Declares the contract for a reconnection controller: BeginReconnect starts a reconnect to an
 * address and port after a wait, EndReconnect stops it, and the events and timing properties
 * report its progress between those calls.
 */
using System;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls.Services
{
    public interface IReconnectionControlService
    {
        event EventHandler IntervalElapsed;
        event EventHandler BeginConnect;
        event EventHandler EndConnect;
        event EventHandler ReconnectCompleted;
        event EventHandler ReconnectAborted;

        string Address { get; }
        int Port { get; }
        TimeSpan Interval { get; set; }
        TimeSpan Delay { get; }
        TimeSpan Elapsed { get; }
        TimeSpan Remaining { get; }

        /// <summary>
        /// Holds a ReconnectionState flag value, whose bit 8 is set for every in-progress phase.
        /// </summary>
        ReconnectionState State { get; }

        bool Waiting { get; }
        bool Connecting { get; }
        bool WaitingToConnect { get; }

        TimeSpan ReconnectDuration { get; set; }

        IApplianceConnectionService ApplianceService { get; set; }

        bool ReconnectInProcess { get; }

        bool ReconnectAbortedNotNull();

        bool ReconnectCompletedNotNull();

        void BeginReconnect(string addr, int port, TimeSpan wait, bool lostConnection);

        void EndReconnect();
    }
}
