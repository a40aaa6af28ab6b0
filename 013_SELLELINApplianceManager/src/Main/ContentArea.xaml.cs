/*
 * Hosts navigated content: Navigate replaces the control's DataContext with the given data, so the
 * XAML bindings re-evaluate against the new object.
 */
namespace SELLELIN.ApplianceManager.Main
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    using SELLELIN.Tools;
    using SELLELIN.AppliancePluginLibrary.Navigation;

    public partial class ContentArea : UserControl, IContentArea
    {
        public ContentArea()
        {
            InitializeComponent();
        }

        public void Navigate(IContentAreaData data)
        {
            DataContext = data;
        }
    }
}
