using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// A text dialog hosted in a ViewPane: a label, one editable text and OK/Cancel. OK hands the
    /// text to the validate delegate (when given) and, if it passes, to the complete delegate;
    /// Cancel hands it to the complete delegate as not accepted. Either closes the host.
    /// </summary>
    public partial class TextBoxControl2 : UserControl, IPaneContent
    {
        public delegate bool ValidateDelegate(string text);

        public delegate void DialogCompleteDelegate(bool OK, string text, object context);

        private readonly object m_context;
        private readonly ValidateDelegate m_validate;
        private readonly DialogCompleteDelegate m_complete;
        private bool m_interpretReturnAsOk;

        public TextBoxControl2(string text, object context, ValidateDelegate validate, DialogCompleteDelegate complete, int maxLength, bool readOnly)
        {
            InitializeComponent();
            label.Text = text;
            m_context = context;
            m_validate = validate;
            m_complete = complete;
            body.MaxLength = maxLength;
            body.IsReadOnly = readOnly;
            Loaded += (sender, e) =>
            {
                body.Focus();
                body.SelectAll();
            };
        }

        public ViewPane Host { get; set; }

        /// <summary>
        /// True: Return accepts the dialog (one-line text); false: Return starts a new line.
        /// </summary>
        public bool InterpretReturnAsOk
        {
            set
            {
                m_interpretReturnAsOk = value;
                body.AcceptsReturn = !value;
            }
        }

        public string TextBody
        {
            set { body.Text = value; }
        }

        public void SetHeight(int height)
        {
            body.Height = height;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (m_validate != null && !m_validate(body.Text))
            {
                return;
            }
            if (Host != null) Host.Close();
            if (m_complete != null) m_complete(true, body.Text, m_context);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null) Host.Close();
            if (m_complete != null) m_complete(false, body.Text, m_context);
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
