/*
 * Code-behind for the license screen: it loads its XAML, lets the owner turn off both license
 * buttons with DisableLicense, and answers the context-help command by opening context help with
 * id 8 over the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Tools.Services;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Licensing
{
    /// <summary>
    /// Component license screen class
    /// </summary>
    public partial class LicenseScreen : UserControl
    {
        public LicenseScreen()
        {
            InitializeComponent();
        }

        public void DisableLicense()
        {
            // This class only disables the buttons and never enables them again.
            GetLicReqButton.IsEnabled = false;
            UpdateLicButton.IsEnabled = false;
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 8);
        }
    }
}
