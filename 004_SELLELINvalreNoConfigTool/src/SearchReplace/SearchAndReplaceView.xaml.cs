/*
 * Code-behind for the search and replace pane. When its DataContext is a SearchAndReplaceVM, the
 * VM's Busy and Finished events block and unblock the Busy overlay, and the VM's close request
 * closes the hosting pane. Handlers are removed from the previous VM before the new one is
 * attached, so a replaced VM no longer drives this view. Cancel closes the host, and context help
 * shows the help topic and logs an audit message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Interaction logic for SearchAndReplaceView.xaml
    /// </summary>
    public partial class SearchAndReplaceView : System.Windows.Controls.UserControl, IPaneContent
    {
        public SearchAndReplaceView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SRView_DataContextChanged);
        }

        /// <summary>
        /// Both old and new values are tested with `as`, so a DataContext of any other type is
        /// ignored on that side.
        /// </summary>
        private void SRView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhook from old VM
            SearchAndReplaceVM oldVM = e.OldValue as SearchAndReplaceVM;
            if (oldVM != null)
            {
                oldVM.Busy -= OnBusy;
                oldVM.Finished -= OnFinished;
                oldVM.ClosableBehavior.RequestClose -= OnClose;
            }
            // Hook up with new VM
            SearchAndReplaceVM newVm = e.NewValue as SearchAndReplaceVM;
            if (newVm != null)
            {
                newVm.Busy += OnBusy;
                newVm.Finished += OnFinished;
                newVm.ClosableBehavior.RequestClose += OnClose;

                // The VM raises its first "Loading references..." in its constructor, before this
                // handler can subscribe, so the current loading state is read here instead.
                if (newVm.LoadingReferences)
                {
                    this.Busy.StartBlocking("Loading references...");
                }
                else
                {
                    Busy.StopBlocking();
                }
            }
        }

        /// <summary>
        /// Set by the pane host; while null, close requests and Cancel do nothing.
        /// </summary>
        public ViewPane Host
        {
            get;
            set;
        }

        private void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp((Window)AppContainer.configWindow, ContextIDs.Search_and_Replace);
            string message = "Help Page: Search and Replace, accessed from Search and Replace View";
            LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, message);
            // Logs the help access as an audit entry through the current appliance's edit handler,
            // passing this view's dispatcher.
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, this.Dispatcher, null);
        }

        private void OnBusy(string message)
        {
            this.Busy.StartBlocking(message);
        }

        private void OnFinished()
        {
            this.Busy.StopBlocking();
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Reached from the VM's close request and from any mode's close request relayed
            // through it.
            if (this.Host != null)
            {
                this.Host.Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.Host != null)
            {
                this.Host.Close();
            }
        }
    }
}
