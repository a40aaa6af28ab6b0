/*
 * Checks that weak event subscriptions let their listeners be garbage collected. Listeners are
 * created on a thread that then ends, so no local keeps them reachable, and the GC is run.
 * WeakEventHandler must drop a dead listener from the source on the next raise. DelegateCommand's
 * CommandCompleted must reach the live handler but not a collected one.
 */
using System;
using System.Threading;
using MvvmPearls.Commands;
using MvvmPearls.WeakEvents;
using Xunit;

namespace Program.Tests.Mvvm
{
    public class WeakEventTests
    {
        /// <summary>
        /// Counts calls on any CountingListener. It is static so that counting needs no reference
        /// to a listener, and each test resets it before use.
        /// </summary>
        static int s_deadCalls;

        class CountingListener
        {
            public void OnEvent(object sender, EventArgs e) { Interlocked.Increment(ref s_deadCalls); }
        }

        // The listener is made and subscribed on a thread that then ends, so no stack slot keeps it alive.
        static void SubscribeCollectable(Action<EventHandler<EventArgs>> add)
        {
            var t = new Thread(() => add(new CountingListener().OnEvent));
            t.Start();
            t.Join();
            // Collects, waits for finalizers, then collects again, so objects released by
            // finalizers are reclaimed too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        class Source
        {
            public event EventHandler Changed;
            /// <summary>
            /// Counts the delegates on Changed, giving 0 when it is null.
            /// </summary>
            public int Subscribers { get { return Changed == null ? 0 : Changed.GetInvocationList().Length; } }
            public void Raise() { if (Changed != null) Changed(this, EventArgs.Empty); }
            public static void Add(Source s, EventHandler h) { s.Changed += h; }
            public static void Remove(Source s, EventHandler h) { s.Changed -= h; }
        }

        [Fact]
        public void WeakEventHandlerDropsCollectedListenerFromSource()
        {
            var source = new Source();
            s_deadCalls = 0;
            var t = new Thread(() =>
            {
                var listener = new CountingListener();
                WeakEventHandler.Register(source, Source.Add, Source.Remove, listener, listener.OnEvent);
            });
            t.Start();
            t.Join();
            // The registration adds one delegate to Changed. The later asserts show it does not
            // keep the listener alive.
            Assert.Equal(1, source.Subscribers);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The raise finds the listener gone, so OnEvent is never called and the registration
            // is removed from Changed.
            source.Raise();

            Assert.Equal(0, s_deadCalls);
            Assert.Equal(0, source.Subscribers);
        }

        [Fact]
        public void CommandCompletedReachesLiveListenerOnly()
        {
            int ran = 0;
            var cmd = new DelegateCommand(() => ran++, false);
            CommandCompletedEventArgs seen = null;
            EventHandler<CommandCompletedEventArgs> live = (s, e) => seen = e;
            cmd.CommandCompleted += live;
            s_deadCalls = 0;
            // The lambda added here holds the listener's delegate. The asserts require that
            // CommandCompleted does not call it once the GC has run.
            SubscribeCollectable(h => cmd.CommandCompleted += (s, e) => h(s, e));

            cmd.Execute("p");

            Assert.Equal(1, ran);
            Assert.True(cmd.IsCommandComplete);
            Assert.Same(cmd, seen.Command);
            Assert.Equal("p", seen.CommandParameter);
            Assert.Equal(0, s_deadCalls);
            // live must stay referenced until after Execute, which this call ensures.
            GC.KeepAlive(live);
        }
    }
}
