/*
 * Checks PropertyObserver<T>. Handlers registered by name or by property expression run only for
 * their own property, stop after UnregisterHandler, and all run when the event names an empty
 * property.
 */
using System.ComponentModel;
using MvvmPearls.Utilities;
using Xunit;

namespace Program.Tests.Mvvm
{
    public class PropertyObserverTests
    {
        class Source : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public string State { get; set; }
            public int Mode { get; set; }
            /// <summary>
            /// Raise has no null check, so a subscriber must exist first; the observer's
            /// subscription provides it.
            /// </summary>
            public void Raise(string name) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }

        [Fact]
        public void HandlerRunsForItsPropertyOnlyUntilUnregistered()
        {
            var src = new Source();
            int state = 0, mode = 0;
            var obs = new PropertyObserver<Source>(src)
                .RegisterHandler("State", s => state++)
                .RegisterHandler(s => s.Mode, s => mode++);

            src.Raise("State");
            // A property name with no handler is ignored.
            src.Raise("Other");
            Assert.Equal(1, state);
            Assert.Equal(0, mode);

            src.Raise("Mode");
            Assert.Equal(1, mode);

            // Unregistering by expression removes only the Mode handler, so the State handler
            // keeps running.
            obs.UnregisterHandler(s => s.Mode);
            src.Raise("Mode");
            src.Raise("State");
            Assert.Equal(1, mode);
            Assert.Equal(2, state);
        }

        [Fact]
        public void ChangeOfAllPropertiesCallsEveryHandler()
        {
            var src = new Source();
            int state = 0, mode = 0;
            var obs = new PropertyObserver<Source>(src)
                .RegisterHandler("State", s => state++)
                .RegisterHandler("Mode", s => mode++);

            // An empty property name, the INotifyPropertyChanged convention for "all properties",
            // reaches every handler.
            src.Raise("");

            Assert.Equal(1, state);
            Assert.Equal(1, mode);
            // Keeps obs referenced through the raise and the asserts, since nothing else holds it
            // after construction.
            System.GC.KeepAlive(obs);
        }
    }
}
