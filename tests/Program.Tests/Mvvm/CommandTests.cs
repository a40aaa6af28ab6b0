/*
 * Covers ViewModelBase's command binding. Methods marked with the Command attribute become
 * ICommands, found by method name through GetCommand or as a dynamic member. Preview names a
 * property or method that decides CanExecute. The tests also check CanExecuteChanged through
 * UpdateCommand, the refusal of a command method that returns a value, and that PropertyChanged
 * arrives before a setter returns.
 */
using System;
using System.Windows.Input;
using MvvmPearls.Metadata;
using MvvmPearls.ViewModels;
using Xunit;

namespace Program.Tests.Mvvm
{
    public class CommandTests
    {
        class EditorViewModel : ViewModelBase
        {
            public int Saved;
            public string Opened;
            /// <summary>
            /// CanSave reads this at each CanExecute call, so flipping it changes the answer
            /// without any notification.
            /// </summary>
            public bool CanSaveNow;

            public bool CanSave { get { return CanSaveNow; } }

            [Command(Preview = "CanSave", Update = false)]
            public void Save() { Saved++; }

            [Command(Update = false)]
            public void Open(string name) { Opened = name; }

            /// <summary>
            /// This method is private and takes the command parameter. The asserts on Close show
            /// the preview still finds it and receives the parameter: 0 is refused and 3 is
            /// allowed.
            /// </summary>
            bool CanClose(int code) { return code > 0; }

            [Command(Preview = "CanClose", Update = false)]
            public void Close(int code) { }
        }

        class BadViewModel : ViewModelBase
        {
            /// <summary>
            /// Count returns int, so constructing BadViewModel throws with the method name in the
            /// message.
            /// </summary>
            [Command]
            public int Count() { return 0; }
        }

        [Fact]
        public void CommandMethodsAreBoundByName()
        {
            var vm = new EditorViewModel();

            ICommand save = vm.GetCommand("Save");
            Assert.False(save.CanExecute(null));
            vm.CanSaveNow = true;
            Assert.True(save.CanExecute(null));
            save.Execute(null);
            Assert.Equal(1, vm.Saved);

            vm.GetCommand("Open").Execute("log.txt");
            Assert.Equal("log.txt", vm.Opened);

            ICommand close = vm.GetCommand("Close");
            Assert.False(close.CanExecute(0));
            Assert.True(close.CanExecute(3));

            // An unknown name yields null rather than an exception.
            Assert.Null(vm.GetCommand("Missing"));
        }

        [Fact]
        public void DynamicMemberOfTheMethodNameIsTheCommand()
        {
            dynamic vm = new EditorViewModel();
            ICommand save = vm.Save;
            // The dynamic member returns the same instance that GetCommand does, not a new
            // wrapper.
            Assert.Same(((EditorViewModel)vm).GetCommand("Save"), save);
        }

        [Fact]
        public void UpdateCommandRaisesCanExecuteChanged()
        {
            var vm = new EditorViewModel();
            int changed = 0;
            vm.GetCommand("Save").CanExecuteChanged += (s, e) => changed++;

            // Raises CanExecuteChanged exactly once for the named command.
            vm.UpdateCommand("Save");

            Assert.Equal(1, changed);
        }

        [Fact]
        public void CommandMethodWithResultIsRefused()
        {
            var ex = Assert.ThrowsAny<Exception>(() => new BadViewModel());
            Assert.Contains("Count", ex.Message);
        }

        [Fact]
        public void PropertyChangeGoesThroughExecuteAndArrivesBeforeReturn()
        {
            // DynamicObservable raises through Execute.OnUIThread, which waits for the raise; with no WPF
            // application (Mono) it raises on the calling thread.
            var vm = new EditorViewModel();
            string raised = null;
            vm.PropertyChanged += (s, e) => raised = e.PropertyName;

            vm.DisplayName = "x";

            // The handler has already run by the time the setter returns, so no waiting is needed.
            Assert.Equal("DisplayName", raised);
        }
    }
}
