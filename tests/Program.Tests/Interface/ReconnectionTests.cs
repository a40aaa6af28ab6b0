/*
 * Checks ReconnectionControl with two test implementations of IApplianceConnectionService.
 * Appliance answers each Connect from a queue of results after a short delay, while HeldAppliance
 * answers only when the test calls Answer. The first test counts attempts until a success code
 * arrives. The second ends a reconnect while an attempt is open and checks that the service is
 * back at Ready and can begin again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls.Services;
using Xunit;

namespace Program.Tests.Interface
{
    /// <summary>
    /// Reconnecting after a lost link (019 ReconnectionControl): it retries until the appliance's
    /// connect reports success, then completes.
    /// </summary>
    public class ReconnectionTests
    {
        /// <summary>Answers each Connect a little later, as the appliance's own connect does, with the next result.</summary>
        class Appliance : IApplianceConnectionService
        {
            /// <summary>
            /// Each Connect dequeues one result, so the queue must hold one result per expected
            /// attempt; one attempt more would throw on the empty queue.
            /// </summary>
            public readonly Queue<ConnectionResults> Results = new Queue<ConnectionResults>();
            public int Attempts;
            public event EventHandler<ConnectedEventArgs> Connected;
            public event EventHandler<DisconnectedEventArgs> Disconnected;

            public void Connect(string addr, int port, Dispatcher disp)
            {
                Attempts++;
                ConnectionResults result = Results.Dequeue();
                // The answer is raised from a continuation 50 ms later, not inside Connect, so
                // Connect returns before its result arrives.
                Task.Delay(50).ContinueWith(t => Connected(this, new ConnectedEventArgs(result, addr, port, "")));
            }

            public void Disconnect()
            {
            }
        }

        /// <summary>
        /// Each success code runs as its own case, and either one must end the retries.
        /// </summary>
        [Theory]
        [InlineData(ConnectionResults.CONNECT_SUCCESS)]   // Appliance
        [InlineData(ConnectionResults.Success)]           // ApplianceImage
        public void RetriesUntilConnected(ConnectionResults success)
        {
            Appliance appliance = new Appliance();
            appliance.Results.Enqueue(ConnectionResults.CONNECT_FAILED);
            appliance.Results.Enqueue(success);
            // Built with a 100 ms TimeSpan and a null last argument; the 10 s wait below leaves
            // room for the failed attempt and the one after it.
            IReconnectionControlService reconnect = ReconnectionControl.GetReconnectionService(appliance, TimeSpan.FromMilliseconds(100), null);
            ManualResetEvent completed = new ManualResetEvent(false);
            reconnect.ReconnectCompleted += (sender, e) => completed.Set();

            reconnect.BeginReconnect("127.0.0.1", Subnet.CommandPort, TimeSpan.Zero, true);

            Assert.True(completed.WaitOne(10000));
            // Traced: the first Connect gets CONNECT_FAILED, another attempt follows, the second
            // gets the success code, and no third attempt is made.
            Assert.Equal(2, appliance.Attempts);
            Assert.Equal(ReconnectionState.Completed, reconnect.State);
        }

        /// <summary>Holds each Connect open until the test answers it.</summary>
        class HeldAppliance : IApplianceConnectionService
        {
            /// <summary>
            /// Set when Connect is called, so the test knows an attempt is open before it ends the
            /// reconnect.
            /// </summary>
            public readonly ManualResetEvent Connecting = new ManualResetEvent(false);
            public event EventHandler<ConnectedEventArgs> Connected;
            public event EventHandler<DisconnectedEventArgs> Disconnected;

            public void Connect(string addr, int port, Dispatcher disp)
            {
                Connecting.Set();
            }

            public void Disconnect()
            {
            }

            public void Answer(ConnectionResults result)
            {
                // The null-conditional call skips raising Connected when no handler is attached.
                Connected?.Invoke(this, new ConnectedEventArgs(result, "127.0.0.1", Subnet.CommandPort, ""));
            }
        }

        [Fact]
        public void EndingDuringAnAttemptLetsTheNextReconnectStart()
        {
            HeldAppliance appliance = new HeldAppliance();
            IReconnectionControlService reconnect = ReconnectionControl.GetReconnectionService(appliance, TimeSpan.FromMilliseconds(100), null);
            reconnect.BeginReconnect("127.0.0.1", Subnet.CommandPort, TimeSpan.Zero, true);
            Assert.True(appliance.Connecting.WaitOne(10000));

            // The reconnect is ended while the attempt is open; the appliance answers afterwards.
            reconnect.EndReconnect();
            appliance.Answer(ConnectionResults.CONNECT_FAILED);

            // After the late CONNECT_FAILED answer the state is Ready, and a fresh BeginReconnect
            // followed by EndReconnect runs without error.
            Assert.Equal(ReconnectionState.Ready, reconnect.State);
            reconnect.BeginReconnect("127.0.0.1", Subnet.CommandPort, TimeSpan.Zero, true);
            reconnect.EndReconnect();
        }
    }
}
