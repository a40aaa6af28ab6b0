/*
 * Shown in a pane, this control closes its host when any key is pressed or the button is clicked,
 * and focuses OK on load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.InterfaceControls
{
	/// <summary>
	/// Interaction logic for LogItemControl.xaml
	/// </summary>
	public partial class LogItemControl : UserControl, IPaneContent
	{
		public LogItemControl()
		{
			this.InitializeComponent();
            // KeyDown on the control fires for every key, so any keystroke dismisses the pane.
            this.KeyDown += LogItemControl_KeyDown;
		}

        private void LogItemControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Host stays null until assigned; the check makes closing a no-op until then.
            if (Host != null)
                Host.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
                Host.Close();
        }

        #region IPaneContent Members

        public ViewPane Host { get; set; }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Giving OK focus lets key presses bubble up to this control's KeyDown handler.
            OKButton.Focus();
        }
	}
}
