using System.Windows;
using System.Windows.Controls;

namespace SelraTec.Controls
{
    /// <summary>
    /// Interaction logic for LoadingSpinner.xaml
    /// </summary>
    public partial class LoadingSpinner : UserControl
    {
        /// <summary>
        /// A spinning indicator that starts its endless rotation when it is loaded.
        /// </summary>
        public LoadingSpinner()
        {
            InitializeComponent();
        }
    }
}
