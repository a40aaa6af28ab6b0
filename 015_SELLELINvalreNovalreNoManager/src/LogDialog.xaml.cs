/*
 * Hosts a log viewer inside a view pane. Setting Host stores the pane and hands it to the viewer
 * as well. Loaded gives the viewer the main window's nested-dialog opener, and Close asks the host
 * pane to close.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Interaction logic for LogDialog.xaml
    /// </summary>
    public partial class LogDialog : UserControl, IPaneContent
    {
        private ViewPane m_host;

        public LogDialog()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(LogDialog_Loaded);
        }

        /// <summary>
        /// Initializes the control after all variables that belong to the App object have been initialized
        /// </summary>
        private void LogDialog_Loaded(object sender, RoutedEventArgs e)
        {
            logViewer.AssignOpenPaneOperation(App.MainWindow.OpenNestedDialog);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a host has been assigned through Host.
            if (m_host != null)
            {
                m_host.Close();
            }
        }

        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                this.logViewer.Host = value;
            }
        }
    }
}
