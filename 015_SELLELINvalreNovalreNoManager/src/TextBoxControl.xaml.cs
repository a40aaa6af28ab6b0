using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// One-line text entry shown in a ViewPane dialog. The caller reads ChangesAccepted and
    /// TextBody when the pane closes: true after OK, false after Cancel, null when the pane was
    /// closed some other way.
    /// </summary>
    public partial class TextBoxControl : UserControl, IPaneContent
    {
        private bool m_interpretReturnAsOk;

        public TextBoxControl()
        {
            InitializeComponent();
            Loaded += (sender, e) => body.Focus();
        }

        public ViewPane Host { get; set; }

        public bool? ChangesAccepted { get; private set; }

        public bool InterpretReturnAsOk
        {
            get { return m_interpretReturnAsOk; }
            set
            {
                m_interpretReturnAsOk = value;
                body.AcceptsReturn = !value;
            }
        }

        public string TextBody
        {
            get { return body.Text; }
            set { body.Text = value; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ChangesAccepted = true;
            if (Host != null) Host.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ChangesAccepted = false;
            if (Host != null) Host.Close();
        }

        private void body_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && m_interpretReturnAsOk)
            {
                OK_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Cancel_Click(sender, e);
                e.Handled = true;
            }
        }
    }
}
