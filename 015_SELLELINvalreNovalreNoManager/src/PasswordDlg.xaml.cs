/*
 * Collects a new password entered twice and reports the outcome through events. AcceptChanges
 * rejects an empty password or one that differs from the confirmation box. Otherwise it closes the
 * host pane and raises ChangesAccepted. The Cancel button, Escape or the pane closing lead to
 * CancelChanges and ChangesCanceled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.valreNoManager
{
	/// <summary>
	/// Interaction logic for PasswordDlg.xaml
	/// </summary>
	public partial class PasswordDlg : UserControl, IPaneContent
	{
		ViewPane m_host = null;
		
		public event EventHandler ChangesAccepted;
		public event EventHandler ChangesCanceled;
		
		public PasswordDlg()
		{
			this.InitializeComponent();
		}
		
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            PasswordBox.Focus();
        }

        /// <summary>
        /// Read live from the box, so listeners should read it after ChangesAccepted.
        /// </summary>
        public String Password
		{
			get { return PasswordBox.Password; }
		}
		
		public void AcceptChanges()
		{
			// Emptiness is checked first, so two empty boxes report an empty password rather than
			// a mismatch. On either error the password text is selected for retyping and the
			// dialog stays open.
			if (string.IsNullOrEmpty(PasswordBox.Password))
			{
				App.ShowMessageBox("Password can't be empty.", "Empty Password", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				PasswordBox.SelectAll();
				PasswordBox.Focus();
			}
			else if (PasswordBox.Password != Confirm.Password)
			{
				App.ShowMessageBox("Confirmation box contains a different value than the password box!", "Password Not Confirmed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				PasswordBox.SelectAll();
				PasswordBox.Focus();
			}
			else
			{
				if (m_host != null)
				{
					m_host.Closed -= new RoutedEventHandler(host_Closed);
					m_host.Close();
				}
					
				if (ChangesAccepted != null)
					ChangesAccepted(this, new EventArgs());
			}
		}
		
		public void CancelChanges()
		{
			if (m_host != null)
				m_host.Close();
		
			if (ChangesCanceled != null)
				ChangesCanceled(this, new EventArgs());
		}
		
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			AcceptChanges();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			CancelChanges();
		}
		
		public ViewPane Host
		{
			get { return m_host; }
			set
			{
				// Assigning the same pane again is ignored, so Closed is never subscribed twice.
				if (m_host != value)
				{
					if (m_host != null)
						m_host.Closed -= new RoutedEventHandler(host_Closed);
						
					m_host = value;
				
					if (value != null)
						value.Closed += new RoutedEventHandler(host_Closed);
				}
			}
		}
		
		/// <summary>
		/// Closing the pane after OK does not land here, because AcceptChanges unhooks this handler first.
		/// Listeners therefore get ChangesAccepted without ChangesCanceled.
		/// </summary>
		private void host_Closed(object sender, RoutedEventArgs e)
		{
			CancelChanges();
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				// Enter and Escape are marked handled so the key event stops here; other keys go
				// to the base handler.
				case Key.Return:
					AcceptChanges();
					e.Handled = true;
					break;
				case Key.Escape:
					CancelChanges();
					e.Handled = true;
					break;
				default:
					base.OnKeyDown(e);
					break;
			}
		}
	}
}
