/*
 * Code-behind for a WPF user control; its constructor only runs InitializeComponent, which loads
 * the control's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings
{
    /// <summary>
    /// Interaction logic for TimeManagementSetTimeZoneAdminView.xaml
    /// </summary>
    public partial class TimeManagementSetTimeZoneAdminView : UserControl
	{
		public TimeManagementSetTimeZoneAdminView()
		{
			this.InitializeComponent();
		}
	}
}
