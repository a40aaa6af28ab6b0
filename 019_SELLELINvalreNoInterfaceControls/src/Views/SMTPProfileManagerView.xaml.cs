/*
 * Hosts the SMTP profile manager view model and shows a blocking busy overlay while profile
 * changes are being saved. On each DataContext change, it moves its InProgressChanged subscription
 * from the old view model's edit behavior to the new one. It also copies that view model's config
 * and edit handler into fields. The context-help command opens the SMTP profiles help page and
 * writes an audit log entry through the stored edit handler, so an SMTPProfileManagerVM must have
 * been set as DataContext before help is requested.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELLELIN.valreNo.InterfaceControls.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    public partial class SMTPProfileManagerView : UserControl
    {
        //---------------
        // Constructor
        //---------------

        public SMTPProfileManagerView()
        {
            InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SMTPProfileManagerView_DataContextChanged);
        }

        //--------------------
        // DataContextChanged
        //--------------------

        void SMTPProfileManagerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SMTPProfileManagerVM vm = e.OldValue as SMTPProfileManagerVM;
            if (vm != null)
            {
                // Detaches the same handler method that is attached below, so a replaced view
                // model stops toggling this overlay.
                vm.EditBehavior.InProgressChanged -= new Action<object, bool>(InProgressChanged);

                // When the new context is not an SMTPProfileManagerVM, these values from the old
                // one remain in the fields.
                m_config = vm.m_config;
                m_editHandler = vm.m_editHandler;
            }

            vm = e.NewValue as SMTPProfileManagerVM;
            if (vm != null)
            {
                vm.EditBehavior.InProgressChanged += new Action<object, bool>(InProgressChanged);

                m_config = vm.m_config;
                m_editHandler = vm.m_editHandler;
            }
        }

        //------------------
        // InProgressChanged
        //------------------

        private void InProgressChanged(Object obj, bool inProgress)
        {
            // The edit behavior's flag drives the overlay: true shows it with a fixed saving
            // message, and false removes it.
            if (inProgress)
            {
                busy.StartBlocking("Saving profile changes...");
            }
            else
            {
                busy.StopBlocking();
            }
        }

        //------------------------
        // Commands: ContexHelp
        //------------------------

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(Application.Current.MainWindow, HelpInterface.ContextIDs.SMTP_Profiles);

            string msg = "Help Page: SMTP Profiles, accessed from SMTP Profile Manager View";
            // The entry carries the config version taken from the last SMTPProfileManagerVM set as
            // DataContext.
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
