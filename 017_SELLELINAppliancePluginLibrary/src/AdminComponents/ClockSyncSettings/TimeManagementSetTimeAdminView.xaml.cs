/*
 * Code-behind for a user control whose only logic is loading its markup through
 * InitializeComponent when constructed.
 */
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings
{
    /// <summary>
    /// Interaction logic for TimeManagementSetTime.xaml
    /// </summary>
    public partial class TimeManagementSetTimeAdminView : UserControl
    {
        public TimeManagementSetTimeAdminView()
        {
            InitializeComponent();
        }
    }
}
