using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.ApplianceManager.Session
{
	/// <summary>
	/// The login form of LoginViewModel; a PasswordBox does not bind, so its text is handed on here.
	/// </summary>
	public partial class LoginView : UserControl
	{
		public LoginView()
		{
			InitializeComponent();
		}

		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as LoginViewModel;
			if (vm != null)
				vm.Password = password.Password;
		}
	}
}
