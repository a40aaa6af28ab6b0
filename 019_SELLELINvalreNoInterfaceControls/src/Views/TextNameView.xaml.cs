using System.Windows;
using System.Windows.Controls;

using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.InterfaceControls.ViewModels;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    /// <summary>
    /// Interaction logic for TextNameView.xaml
    /// </summary>

    public partial class TextNameView : UserControl
    {
        /// <summary>
        /// Creates the control.
        /// </summary>

        public TextNameView()
        {
            // Has no code behind; the markup does all the work.
            InitializeComponent();
        }
    }
}
