/*
 * Code-behind for the user management screen: it loads its XAML, scrolls back to the top each time
 * the control is loaded, and answers the context-help command by opening context help with id 6
 * over the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.Services;

using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Users
{
    /// <summary>
    /// User management screen class
    /// </summary>
    public partial class UsersScreen : UserControl
    {
        #region Constructor
        /// <summary>
        /// Default constructor, initializes the screens controls.
        /// </summary>
        public UsersScreen()
        {
            InitializeComponent();

            // Loaded fires each time the control enters the visual tree, so a screen that is shown
            // again also starts at the top.
            Loaded += UsersScreen_Loaded;
        }
        
        #endregion

        private void UsersScreen_Loaded(object sender, RoutedEventArgs e)
        {
            scroll.ScrollToTop();
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 6);
        }        
    }
}
