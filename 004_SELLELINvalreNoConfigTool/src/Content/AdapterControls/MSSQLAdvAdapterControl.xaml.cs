/*
 * Pane content that edits the connection string extras of an MsSqlAdapter clone supplied through
 * Settings. OK or Enter sets ChangesAccepted to true and Cancel sets it to false; either one
 * closes Host. The caller reads ChangesAccepted and Settings in the Host's Closed handler to
 * decide whether to copy values back. The help command shows the page given by HelpContextID and
 * logs that access.
 */
using System.Xml.Schema;
using System.Windows;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for MSSQLAdvAdapterControl.xaml
    /// </summary>
    public partial class MSSQLAdvAdapterControl : System.Windows.Controls.UserControl, IPaneContent
    {
        #region Private Variables
            /// <summary>
            /// Stays null until OK, Enter or Cancel sets it.
            /// </summary>
            private bool? m_result = null;
            private MsSqlAdapter m_adapter;
        #endregion

        #region Public Variables
        /// <summary>
        /// Set by the opener before showing, and used by ContextHelp_Executed.
        /// </summary>
        public int HelpContextID;
        #endregion

        #region Constructor
        public MSSQLAdvAdapterControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        public bool? ChangesAccepted
        {
            get { return m_result; }
        }

        public MsSqlAdapter Settings
        {
            get { return m_adapter; }
            set 
            {
                // A null value is ignored, so the previous adapter and bindings remain.
                if (value != null)
                {
                    this.DataContext = value;
                    m_adapter = value;
                }
            }
        }

        #endregion

        #region Event Handlers
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ConnectionStringExtras.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OnOK();
        }

        private void OnOK()
        {
            m_result = true;
            if (Host != null)
            {
                Host.Close();
            }

        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Focus moves to OK before closing so the text box loses focus; with TextBox.Text's
            // default update on lost focus, the typed value then reaches Settings.
            if (e.Key == Key.Return)
            {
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

        public ViewPane Host
        {
            get;
            set;
        }

        #endregion

        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                // Read-only mode disables the text box and OK, leaving Cancel as the only way to
                // close.
                ConnectionStringExtras.IsEnabled = !m_readonly;
                OK.IsEnabled = !m_readonly;
            }
        }
        private bool m_readonly = false;

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpContextID);
            string logMsg = "Help Page: MSSQL Adapter, accessed from MSSQL Advanced Adapter Control page";
            // Each help request also sends a system log message through the appliance's edit
            // handler.
            LogMessageEditCommand comm = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, logMsg);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(comm, null, this.Dispatcher, null);
        }
    }
}
