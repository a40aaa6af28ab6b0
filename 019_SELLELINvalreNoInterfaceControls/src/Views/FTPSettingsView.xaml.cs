/*
 * Hosts the FTP settings view model and shows a blocking busy overlay while that view model
 * reports work in progress. On each DataContext change, the view moves its Busy and Finished
 * subscriptions from the old view model to the new one. It also copies the view model's config and
 * edit handler into fields. The context-help command opens the FTP settings help page and then
 * sends an audit log message through that edit handler, so it depends on an FTPSettingsVM having
 * been set as DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELLELIN.Tools;
using SELLELIN.valreNo.InterfaceControls.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    public partial class FTPSettingsView : UserControl
    {
        //---------------
        // Constructor 
        //---------------

        public FTPSettingsView()
        {
            InitializeComponent();

            // The handler is attached in the constructor so the view follows every DataContext
            // swap, not only the first one.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(FTPSettingsView_DataContextChanged);
        }

        //--------------------
        // DataContextChanged
        //--------------------

        void FTPSettingsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FTPSettingsVM vm = e.OldValue as FTPSettingsVM;
            if (vm != null)
            {
                // Delegate removal matches on target and method, so these new delegate objects
                // detach the handlers added earlier, and the old view model no longer drives this
                // overlay.
                vm.Busy -= new Action<string>(OnBusy);
                vm.Finished -= new Action(OnFinished);

                // If the new DataContext is not an FTPSettingsVM, the fields keep these values
                // from the outgoing view model.
                m_config = vm.m_config;
                m_editHandler = vm.m_editHandler;
            }

            vm = e.NewValue as FTPSettingsVM;
            if (vm != null)
            {
                vm.Busy += new Action<string>(OnBusy);
                vm.Finished += new Action(OnFinished);

                m_config = vm.m_config;
                m_editHandler = vm.m_editHandler;
            }
        }

        //-------
        // Busy
        //-------

        void OnBusy(string msg)
        {
            // The view model's message becomes the overlay's text; Finished removes the overlay.
            busyControl.StartBlocking(msg);
        }

        //----------
        // Finished
        //----------

        void OnFinished()
        {
            busyControl.StopBlocking();
        }

        //------------------------
        // Commands: ContexHelp
        //------------------------

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(Application.Current.MainWindow, HelpInterface.ContextIDs.FTP_Settings);

            string msg = "Help Page: FTP Settings, accessed from FTP Settings View";
            // The log entry carries the current config version and is sent through the edit
            // handler taken from the view model.
            LogMessageEditCommand cmd = new LogMessageEditCommand(m_config.ConfigVersion, LogType.AUDIT, msg);
            m_editHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }

        /**************
         * Attributes 
         **************/

        private IEditHandler m_editHandler;      // For sending log messages

        private Config m_config;
    }
}
