/*
 * Code-behind that follows its FTPProfileManagerVM data context. It shows a blocking busy overlay
 * while the view model's edit behavior reports a save in progress, and writes an audit log entry
 * when context help is opened. On each data-context change it unsubscribes from the old view model
 * and subscribes to the new one. It also copies that view model's config and edit handler, which
 * the help handler needs to build its log command.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SELLELIN.valreNo.InterfaceControls.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    public partial class FTPProfileManagerView : UserControl
    {
        public FTPProfileManagerView()
        {
            InitializeComponent();
            this.DataContextChanged += FTPProfileManagerView_DataContextChanged;
        }

        private void FTPProfileManagerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is FTPProfileManagerVM vmOld)
            {
                vmOld.EditBehavior.InProgressChanged -= InProgressChanged;
                // When the new context is not an FTPProfileManagerVM, these fields keep the old
                // view model's values.
                this.m_config = vmOld.m_config;
                this.m_editHandler = vmOld.m_editHandler;
            }
            if (e.NewValue is FTPProfileManagerVM vmNew)
            {
                vmNew.EditBehavior.InProgressChanged += InProgressChanged;
                this.m_config = vmNew.m_config;
                this.m_editHandler = vmNew.m_editHandler;
            }
        }

        /// <summary>
        /// inProgress true raises the overlay with its message, and false removes it.
        /// </summary>
        private void InProgressChanged(object obj, bool inProgress)
        {
            if (inProgress)
                busy.StartBlocking("Saving profile changes...");
            else
                busy.StopBlocking();
        }

        /// <summary>
        /// Relies on m_config and m_editHandler, which are set only after an FTPProfileManagerVM
        /// has become the DataContext.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(System.Windows.Application.Current.MainWindow, HelpInterface.ContextIDs.FTP_Profiles);
            string message = "Help Page: FTP Profiles, accessed from FTP Profile Manager View";
            // The log command is stamped with the current config version and run through the edit
            // handler on this control's dispatcher.
            LogMessageEditCommand cmd = new LogMessageEditCommand(m_config.ConfigVersion, LogType.AUDIT, message);
            m_editHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }
        Config m_config;
        IEditHandler m_editHandler;
    }
}
