/*
 * Confirmation control that reports its answer only through RequestDialogClose: true after OK or
 * Return, and false after Cancel or Escape. The host can read DontDisplay after the close to learn
 * whether the user ticked the option not to show it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.Dialogs
{
    /// <summary>
    /// Confirmation dialog that is answered with Ok or Cancel and offers
    /// an option not to display it again.
    /// </summary>
    public partial class EnterClassicStyle : UserControl, IDialogResponse
    {
        /// <summary>
        /// Set to true only by DoCancel and never reset, so after one cancel every later close also
        /// reports false.
        /// </summary>
        private bool cancelled = false;
        public bool DontDisplay = false;

        public EnterClassicStyle()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DoCancel();
        }

        private void DoClose()
        {
            // With no subscriber attached, OK and Cancel have no visible effect.
            if (RequestDialogClose != null)
            {
                RequestDialogClose(!cancelled);
            }
        }

        private void DoCancel()
        {
            // Must be set before DoClose, so that the close request carries false.
            cancelled = true;
            DoClose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // focus on OK button
            OKButton.Focus();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Flips the flag instead of reading the checkbox. It matches the box only because both
            // start unchecked and each click changes both.
            DontDisplay = !DontDisplay;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    e.Handled = true;
                    DoClose();
                    break;
                case Key.Escape:
                    e.Handled = true;
                    DoCancel();
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        #region IDialogResponse Members
        public event DialogCloseRequest RequestDialogClose;
        #endregion
    }
}
