/*
 * Makes a breadcrumb clickable: pressing the crumb or one of its child elements navigates to the
 * navigation target bound as that element's data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using MvvmPearls;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary;


namespace SELLELIN.ApplianceManager.Main
{
	public partial class Crumb : System.Windows.Controls.UserControl
	{
		public Crumb()
		{
			this.InitializeComponent();
			return;
		}

		private void Crumb_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var target = DataContext as INavigationTarget;
			// Targets that are missing or already current are ignored, so clicking the active
			// crumb does not navigate again.
			if ((target != null) && (target != ServicesContainer.Navigation.Current))
			{
				SELLELIN.AppliancePluginLibrary.ServicesContainer.Navigation.Navigate(target);
			}

			return;
		}

		private void Child_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Here the target comes from the pressed child element, not from the crumb itself.
			var element = sender as FrameworkElement;
			if (element == null)
			{
				return;
			}

			var target = element.DataContext as INavigationTarget;
			if ((target != null) && (target != ServicesContainer.Navigation.Current))
			{
				SELLELIN.AppliancePluginLibrary.ServicesContainer.Navigation.Navigate(target);
			}

			return;
		}

	}
}
