/*
 * Status window for the update. Its constructor hands its Dispatcher to App so the background
 * update can marshal results here. The Set* methods swap the spinner for a success or error
 * indicator, and the error variants also show a blocking message box. The log button is revealed
 * only by SetErrorWithLog, which App calls only after the log path is set.
 */
using System.Windows;
using System.Windows.Controls;
using SelraTec.Controls;

namespace SelraTec
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var curApp = (Application.Current as App);
            // Until this line runs, App.dispatcher is null and App skips every status update.
            curApp.dispatcher = Dispatcher;
            Topmost = true;
        }

        public Window GetMainWindow()
        {
            return this;
        }

        #region Init method

        public void Init()
        {

        }

        #endregion Init method

        #region Button methods

        public void SetSuccess(string msg)
        {
            spinner.Visibility = Visibility.Collapsed;
            success.Visibility = Visibility.Visible;
            success.ToolTip = msg;
        }

        public void SetErrorWithLog(string errMsg)
        {
            Topmost = false;
            Activate();
            spinner.Visibility = Visibility.Collapsed;
            error.Visibility = Visibility.Visible;
            showLogBtn.Visibility = Visibility.Visible;
            onlineSupportBtn.Visibility = Visibility.Visible;

            // MessageBox.Show blocks until it is dismissed. Since App reaches this method through
            // dispatcher.Invoke, the update thread waits as well.
            var messageBoxResult = MessageBox.Show(errMsg, "Update Error");
            error.ToolTip = errMsg;
        }

        public void SetErrorWithoutLog(string errMsg)
        {
            Topmost = false;
            Activate();
            spinner.Visibility = Visibility.Collapsed;
            error.Visibility = Visibility.Visible;
            onlineSupportBtn.Visibility = Visibility.Visible;

            var messageBoxResult = MessageBox.Show(errMsg, "Update Error");
            // This differs from SetErrorWithLog only in leaving showLogBtn hidden, which is used
            // when there is no log to read.
            error.ToolTip = errMsg;
        }

        #endregion Button methods

        #region Event methods

        private void OnlineSupport_Click(object sender, RoutedEventArgs e)
        {
            // Opens the support address with the shell's default handler.
            System.Diagnostics.Process.Start("http://www.northwind-devices.example/support");
        }

        private void ShowLog_Click(object sender, RoutedEventArgs e)
        {
            var curApp = (Application.Current as App);
            LogViewer viewer = new LogViewer();
            // The path comes from App.LogFileName. A read failure is swallowed by LoadLogText, so
            // the dialog opens empty.
            viewer.LoadLogText(curApp.LogFileName);
            viewer.ShowDialog();
        }

        #endregion Event methods
    }
}
