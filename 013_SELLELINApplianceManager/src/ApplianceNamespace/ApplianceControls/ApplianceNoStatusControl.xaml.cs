using System.Windows;
using System.Windows.Input;
using SELLELIN.AppliancePluginLibrary;

namespace SELLELIN.ApplianceManager.ApplianceNamespace.ApplianceControls
{
    /// <summary>
    /// The appliance page of a plugin without status components: its configuration only.
    /// </summary>
    public partial class ApplianceNoStatusControl : System.Windows.Controls.UserControl
    {
        public ApplianceNoStatusControl()
        {
            InitializeComponent();
        }

        private bool bExecutingHelp = false;

        /// <summary>
        /// Help goes to the selected config tab, or to the help contents when none is selected.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!bExecutingHelp)
            {
                bExecutingHelp = true;
                var content = ConfigControl.ConfigTab.SelectedContent as UIElement;
                if (content != null)
                    content.RaiseEvent(e);
                else
                    ServicesContainer.Help.ShowHelpTOC(ServicesContainer.Main.GetMainWindow());
                bExecutingHelp = false;
            }
        }
    }
}
