/*
 * Code-behind for a WPF user control whose constructor just loads its XAML layout.
 */
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles
{
    /// <summary>
    /// Interaction logic for SMTPMessage.xaml
    /// </summary>
    public partial class SMTPMessage : UserControl
    {
        public SMTPMessage()
        {
            InitializeComponent();
        }
    }
}
