/*
 * Code-behind for a MAC edit user control; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// Interaction logic for MACEditView.xaml
    /// </summary>
    public partial class MACEditView : UserControl
    {
        #region Constructors
        public MACEditView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
