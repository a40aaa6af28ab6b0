/*
 * Code-behind for a reference card that only loads its XAML layout and adds no logic of its own.
 */
using SELLELIN.valreNo.EditModel;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Interaction logic for MapElementReferenceView.xaml
    /// </summary>
    public partial class MapElementReferenceView : UserControl
    {
        public MapElementReferenceView()
        {
            InitializeComponent();
        }
    }
}
