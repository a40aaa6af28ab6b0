using System;
using System.Threading;
using MvvmPearls.Commands;
using MvvmPearls.WeakEvents;
using Xunit;

namespace Program.Tests.Mvvm
{
    public class WeakEventTests
    {
        class Listener
        {
            public int Calls;
            public object Sender;
            public void OnEvent(object sender, EventArgs e) { Calls++; Sender = sender; }
        }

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
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        [Fact]
        public void SmartWeakEventCallsLiveListenerAndSkipsCollectedOne()
        {
            var ev = new SmartWeakEvent<EventHandler<EventArgs>>();
            var live = new Listener();
            ev.Add(live.OnEvent);
            s_deadCalls = 0;
            SubscribeCollectable(h => ev.Add(h));

            ev.Raise(this, EventArgs.Empty);

            Assert.Equal(1, live.Calls);
            Assert.Same(this, live.Sender);
            Assert.Equal(0, s_deadCalls);
            GC.KeepAlive(live);
        }

        class Source
        {
            public event EventHandler Changed;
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
            Assert.Equal(1, source.Subscribers);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            source.Raise();

            Assert.Equal(0, s_deadCalls);
            Assert.Equal(0, source.Subscribers);
        }

        [Fact]
        public void RemovedListenerIsNotCalled()
        {
            var ev = new SmartWeakEvent<EventHandler<EventArgs>>();
            var a = new Listener();
            var b = new Listener();
            ev.Add(a.OnEvent);
            ev.Add(b.OnEvent);

            ev.Remove(a.OnEvent);
            ev.Raise(this, EventArgs.Empty);

            Assert.Equal(0, a.Calls);
            Assert.Equal(1, b.Calls);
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
            SubscribeCollectable(h => cmd.CommandCompleted += (s, e) => h(s, e));

            cmd.Execute("p");

            Assert.Equal(1, ran);
            Assert.True(cmd.IsCommandComplete);
            Assert.Same(cmd, seen.Command);
            Assert.Equal("p", seen.CommandParameter);
            Assert.Equal(0, s_deadCalls);
            GC.KeepAlive(live);
        }
    }
}
