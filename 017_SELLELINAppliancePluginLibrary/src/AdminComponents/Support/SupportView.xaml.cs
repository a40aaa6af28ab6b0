using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Support
{
    /// <summary>
    /// Interaction logic for SupportView.xaml
    /// </summary>
    public partial class SupportView : UserControl
    {
        //------------------------------------------------------------------------
        //                          C o n s t r u c t o r
        //------------------------------------------------------------------------
        #region Constructor

        public SupportView()
        {
            this.InitializeComponent();
        }

        #endregion Constructor

        /// <summary>
        /// Only disables the button; the view leaves deciding when support info may not be
        /// retrieved to the caller.
        /// </summary>
        public void DisableRetrieveSupportInfo()
        {
            RetrieveSupportInfoButton.IsEnabled = false;
        }

        /// <summary>
        /// Not referenced from the XAML shown, so it never runs unless something else wires it.
        /// </summary>
        void OpenKnowledgebase_Click(object sender, RoutedEventArgs e)
        {
        }

        //-----------------------------------------------------------------
        // Method:    ContextHelp_Executed
        //
        // Purpose:   Launch help when F1 is pressed
        //-----------------------------------------------------------------
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // F1 opens the support topic, parented to the main window rather than this control.
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), Help.ContextIDs.Support);
        }
    }
}
