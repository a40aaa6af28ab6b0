/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MvvmPearls.ViewModels;
using MvvmPearls;


namespace SELLELIN.ApplianceManager.Session
{
	public partial class ShowUserControl
		: UserControl
	{
		public ShowUserControl()
		{
			InitializeComponent();
			return;
		}
	}
}
