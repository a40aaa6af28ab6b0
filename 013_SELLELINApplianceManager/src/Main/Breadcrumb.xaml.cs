namespace SELLELIN.ApplianceManager.Main
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using SELLELIN.AppliancePluginLibrary.Navigation;

    /// <summary>
    /// The path from the top target down to the current one, one Crumb each.
    /// </summary>
    public partial class Breadcrumb : UserControl, INavigationControl
    {
        public Breadcrumb()
        {
            InitializeComponent();
        }

        public void Navigate(INavigationTarget target)
        {
            var path = new List<INavigationTarget>();
            for (var t = target; t != null; t = t.Parent)
            {
                path.Insert(0, t);
            }
            crumbs.ItemsSource = path;
        }
    }
}
