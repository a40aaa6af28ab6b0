/*
 * Code-behind for a control with a front face and a back face. The flip handler toggles which face
 * is visible. Context help is passed to the tab content visible on the current face, or to the
 * help table of contents when that face has no element selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.AppliancePluginLibrary;

namespace SELLELIN.ApplianceManager.ApplianceNamespace.ApplianceControls
{
    /// <summary>
    /// Interaction logic for ApplianceStatusControl.xaml
    /// </summary>
    public partial class ApplianceStatusControl : System.Windows.Controls.UserControl
    {
        public ApplianceStatusControl()
        {
            InitializeComponent();
        }

        private void OnFlip(object sender, RoutedEventArgs e)
        {
            flip.ShowFront = !flip.ShowFront;
        }
        /// <summary>
        /// Raising the help event on child content can route it back up to this handler; while this
        /// flag is set, that re-entrant call returns at once.
        /// </summary>
        private bool bExecutingHelp = false;

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!bExecutingHelp)
            {
                bExecutingHelp = true;
                UIElement content;
                // The front face holds the configuration control's tabs and the back face holds
                // the status tabs, so the face decides which selected content receives help.
                if (flip.ShowFront)
                    content = ConfigControl.ConfigTab.SelectedContent as UIElement;
                else
                    content = StatusControl.SelectedContent as UIElement;
                if (content != null)
                {
                    content.RaiseEvent(e);
                }
                else
                {
                    ServicesContainer.Help.ShowHelpTOC(ServicesContainer.Main.GetMainWindow());
                }
                // The flag is cleared after forwarding so the next help request is handled again.
                bExecutingHelp = false;
            }
        }
   }
}
