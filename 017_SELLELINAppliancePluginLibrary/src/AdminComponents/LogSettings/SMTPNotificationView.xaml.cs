/*
 * Code-behind for a user control that only loads its markup through InitializeComponent in its
 * constructor.
 */
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
    /// <summary>
    /// Interaction logic for SMTPNotificationVIew.xaml
    /// </summary>
    public partial class SMTPNotificationView : UserControl
    {
        public SMTPNotificationView()
        {
            InitializeComponent();
        }
    }
}
