/*
 * Overlay dialog content that asks the user for a name. The constructor stores the callbacks and
 * the two context objects, then fills the text box with the default. OK runs the optional
 * validator with the typed text and thisObject; a failed check shows the error and leaves the
 * dialog open. Otherwise OK stores Name, calls the finished callback with true and the context
 * object, and closes the overlay. Cancel clears Name, reports false and closes. On load the text
 * is focused and selected so that typing replaces the default.
 */
namespace SELLELIN.AppliancePluginLibrary.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using SELLELIN.Tools;
    using SELLELIN.valreNo.CommBase;
    using SELLELIN.AppliancePluginLibrary.Overlays;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;


    public partial class NameDialogOverlay : UserControl, IOverlayContent
    {
        public string Name;
        public delegate void DialogFinishedDelegate(bool OK, string strName, object contextObj);
        public delegate bool ValidateNameDelegate(string strName, object thisObject, out string errorMessage);

        DialogFinishedDelegate m_dlgFinished;
        ValidateNameDelegate m_validate;
        object m_thisObject;
        object m_contextObj;

        public NameDialogOverlay(string defaultName, DialogFinishedDelegate dlgFinishedDelegate, ValidateNameDelegate validateDelegate, object thisObject, object contextObj)
        {
            m_dlgFinished = dlgFinishedDelegate;
            m_validate = validateDelegate;
            m_thisObject = thisObject;
            m_contextObj = contextObj;
            // The name text box only exists after InitializeComponent, so the default text is set
            // after it.
            InitializeComponent();
            name.Text = defaultName;
        }

        /// <summary>
        /// Set by the hosting overlay; while it is null the buttons still report through the
        /// callback but close nothing.
        /// </summary>
        public IOverlay Overlay { get; set; }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage;
            if(m_validate != null && !m_validate(name.Text, m_thisObject, out errorMessage))
            {
                // Validation error
                ServicesContainer.MessageBox.Show(errorMessage,"Error");
                // Returning here skips the finished callback and keeps the dialog open for
                // correction.
                return;
            }
            Name = name.Text;
            if (m_dlgFinished != null)
            {
                m_dlgFinished(true, name.Text, m_contextObj);
            }
            if (Overlay != null)
                Overlay.Close(false);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Name = "";
            if (m_dlgFinished != null)
            {
                // The callback is given the typed text even though Name has just been cleared.
                m_dlgFinished(false, name.Text, m_contextObj);
            }
            if (Overlay != null)
                Overlay.Close(false);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            name.Focus();
            // Selecting all the text lets the first keystroke replace the default name.
            name.SelectAll();
        }
    }
}
