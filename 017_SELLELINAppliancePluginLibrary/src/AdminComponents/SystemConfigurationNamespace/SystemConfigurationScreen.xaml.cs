/*
 * Code-behind for the system configuration screen: it loads its XAML and answers the context-help
 * command by opening context help with id 18 over the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.SystemConfigurationNamespace
{
    using SELLELIN.Tools.ValidationRules;

    /// <summary>
    /// Interaction logic for SystemConfigurationScreen.xaml
    /// </summary>
    public partial class SystemConfigurationScreen : UserControl
    {
        #region Constructor

        public SystemConfigurationScreen()
        {
            InitializeComponent();
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Help is parented to the main window, not to this control.
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 18);
        }

        #endregion
    }
}
