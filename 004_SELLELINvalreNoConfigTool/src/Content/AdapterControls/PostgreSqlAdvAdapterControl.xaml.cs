/*
 * Edits the connection string extras of a PostgreSQL adapter inside a ViewPane host and reports
 * whether the user accepted. The opener assigns Settings, which also becomes the DataContext, then
 * Host and ReadOnly, and reads ChangesAccepted when the host closes; OK, Enter and Cancel record
 * the result and close the host.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Tools;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class PostgreSqlAdvAdapterControl : UserControl, IPaneContent
    {
        /// <summary>
        /// Null until OK or Cancel is used; true after OK or Enter, false after Cancel.
        /// </summary>
        private bool? m_result;
        private PostgreSqlAdapter m_adapter;

        public int HelpContextID;

        public PostgreSqlAdapter Settings 
        {
            get { return m_adapter; }
            set
            {
                // A null value is ignored, keeping the previous adapter and DataContext.
                if (value != null)
                {
                    DataContext = value;
                    m_adapter = value;
                }
            }
        }

        public PostgreSqlAdvAdapterControl()
        {
            InitializeComponent();
        }

        public bool? ChangesAccepted
        {
            get { return m_result; }
        }

        public ViewPane Host { get; set; }

        #region event handlers

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ConnectionStringExtras.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OnOK();
        }

        void OnOK()
        {
            m_result = true;

            if (Host != null)
            {
                Host.Close();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Moving focus onto OK takes it off the text box first, so a binding that updates
                // on lost focus pushes the typed text into Settings before the pane closes.
                OK.Focus();
                OnOK();
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_result = false;

            if (Host != null)
            {
                Host.Close();
            }
        }
        #endregion

        #region IPaneContent Members

        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                // Only the text box and OK are disabled; Cancel stays usable so the pane can still
                // be closed.
                ConnectionStringExtras.IsEnabled = !m_readonly;
                OK.IsEnabled = !m_readonly;
            }
        }

        #endregion

        /// <summary>
        /// Shows help for HelpContextID, which the opener sets, then sends a SYSTEM log entry
        /// naming the page through the appliance's edit handler.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpContextID);
            string TelemtryString = "Help Page: PostgreSql Adapter, accessed from PostgreSql Advanced Adapter Control page";
            var logMsg = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, TelemtryString);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logMsg, null, Dispatcher, null);
        }
    
    }
}
