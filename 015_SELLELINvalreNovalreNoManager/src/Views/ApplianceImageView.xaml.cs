/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// Interaction logic for ApplianceImageView.xaml
    /// </summary>
    public partial class ApplianceImageView : UserControl
    {
        public ApplianceImageView()
        {
            InitializeComponent();
        }
    }
}
