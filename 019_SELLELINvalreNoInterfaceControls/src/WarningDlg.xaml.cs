/*
 * Pane content for a warning or confirmation with up to three text lines and Accept and Cancel
 * buttons. The caller passes in the owner window, config and edit handler, then uses the style,
 * text, colour and font setters before showing the pane. After the host pane closes, the caller
 * reads the public accept field. Accept sets it to true and closes; Cancel only closes, leaving
 * the field false by default or true after SetWarningStyleToNotify. Copy puts the visible lines on
 * the clipboard, and context help opens over the owner window and writes an audit log entry.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Interaction logic for WarningDlg.xaml
    /// </summary>
    public partial class WarningDlg : UserControl, IPaneContent
    {
        public WarningDlg(Window parentWindow, Config config, IEditHandler editHandler)
        {
            accept = false;
            this.parentWindow = parentWindow;
            InitializeComponent();
            m_config = config;
            m_editHandler = editHandler;
        }
        /// <summary>
        /// The caller's answer, read after the pane closes.
        /// </summary>
        public bool accept;
        public object contextObj;
        public object contextObj2;
        public ViewPane Host { get; set; } = default!;
        /// <summary>
        /// With Cancel hidden, accept is preset to true, so closing the pane by any other route
        /// still reads as acknowledged.
        /// </summary>
        public void SetWarningStyleToNotify()
        {
            accept = true;
            AcceptButton.Content = "OK";
            CancelButton.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Only relabels the buttons; accept stays false, so No or any other close counts as a
        /// refusal.
        /// </summary>
        public void SetWarningStyleToYesNo()
        {
            AcceptButton.Content = "Yes";
            CancelButton.Content = "No";
        }
        public void TurnCopyOptionOn()
        {
            CopyButton.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// A null or empty line is collapsed instead of left blank; this method only collapses and
        /// never makes a line visible again.
        /// </summary>
        public void SetWarningText(string line1, string line2, string line3)
        {
            if (string.IsNullOrEmpty(line1))
            {
                Line1.Visibility = Visibility.Collapsed;
            }
            else
            {
                Line1.Text = line1;
            }
            if (string.IsNullOrEmpty(line2))
            {
                Line2.Visibility = Visibility.Collapsed;
            }
            else
            {
                Line2.Text = line2;
            }
            if (string.IsNullOrEmpty(line3))
            {
                Line3.Visibility = Visibility.Collapsed;
            }
            else
            {
                Line3.Text = line3;
            }
        }
        public void SetBackgroundColor(SolidColorBrush brush)
        {
            MainContainer.Background = brush;
        }
        /// <summary>
        /// lineNum picks the line from 1 to 3; any other number is ignored.
        /// </summary>
        public void SetTextFont(int lineNum, int fontSize)
        {
            switch (lineNum)
            {
                case 1:
                    Line1.FontSize = fontSize;
                    break;

                case 2:
                    Line2.FontSize = fontSize;
                    break;

                case 3:
                    Line3.FontSize = fontSize;
                    break;
            }
        }
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Joins each visible line with a trailing newline, so after SetWarningText("A", "",
            // "C") the clipboard gets "A\nC\n".
            DataObject data = new DataObject();
            string content = "";
            if (Line1.Visibility == Visibility.Visible)
            {
                content += Line1.Text + "\n";
            }

            if (Line2.Visibility == Visibility.Visible)
            {
                content += Line2.Text + "\n";
            }

            if (Line3.Visibility == Visibility.Visible)
            {
                content += Line3.Text + "\n";
            }

            data.SetData(DataFormats.Text, content);
            Clipboard.SetDataObject(data);
        }
        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            accept = true;

            if (Host != null)
                Host.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
                Host.Close();
        }
        private Window parentWindow;
        /// <summary>
        /// Help opens over the window given to the constructor; the audit entry goes through the
        /// same config and edit handler used elsewhere.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(parentWindow, HelpInterface.ContextIDs.ATM_Overview);
            string message = "Help Page: eATM tManager Overview, accessed from Warning Dialog";
            LogMessageEditCommand cmd = new LogMessageEditCommand(m_config.ConfigVersion, LogType.AUDIT, message);
            m_editHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }
        Config m_config;
        IEditHandler m_editHandler;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //defaults to Cancel button, donāt want this to be the case so that enter doesnāt close form without save
            CancelButton.Focus();
        }
    }
}
