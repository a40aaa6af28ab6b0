using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Support
{
    /// <summary>
    /// Interaction logic for SystemLimitsView.xaml
    /// </summary>
    public partial class SystemLimitsView : UserControl, IOverlayContent
    {
        /// <summary>
        /// Initializes a new instance of the SystemLimitsView class.
        /// </summary>
        public SystemLimitsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets Limits.
        /// </summary>
        public IEnumerable<SystemLimitValue> Limits
        {
            get { return (IEnumerable<SystemLimitValue>)GetValue(LimitsProperty); }
            set { SetValue(LimitsProperty, value); }
        }

        /// <summary>
        /// Identifies the Limits dependency property.
        /// </summary>
        public static readonly DependencyProperty LimitsProperty =
            DependencyProperty.Register("Limits", typeof(IEnumerable<SystemLimitValue>), typeof(SystemLimitsView), new UIPropertyMetadata(null, OnLimitsChanged));

        /// <summary>
        /// Handles changes to the Limits property.
        /// </summary>
        /// <param name="depObj">Dependency object.</param>
        /// <param name="e">Event data.</param>
        private static void OnLimitsChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Limits are pushed straight into the items control. Setting the property to null
            // clears the list.
            SystemLimitsView view = depObj as SystemLimitsView;
            view.limitsCtrl.ItemsSource = e.NewValue as IEnumerable<SystemLimitValue>;
        }

        /// <summary>
        /// Clicking Close before an overlay has been assigned does nothing. Close is called with
        /// false.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            if (Overlay != null)
            {
                Overlay.Close(false);
            }
        }

        #region IOverlayContent Interface Implementation
        public IOverlay Overlay
        {
            get;
            set;
        }
        #endregion
    }
}
