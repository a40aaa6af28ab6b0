using System.Windows.Controls;

namespace SELLELIN.ApplianceManager.HomeNamespace
{
    /// <summary>
    /// The home view of the appliance manager.
    /// </summary>
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomeView"/> class.
        /// </summary>
        public HomeView()
        {
            // Loads the XAML markup that builds the layout root.
            InitializeComponent();
        }
    }
}
