/*
 * Lists legal agreements in a tab control and records the user's answer for the overlay that hosts
 * it. Setting Agreements, a dependency property, fills agreementsTab through OnAgreementsChanged.
 * Accept and Cancel set Accepted to true or false and close the host overlay when one is attached.
 * If the overlay closes some other way, Accepted is not set.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.Licensing
{
    /// <summary>
    /// Interaction logic for LegalAgreementControl.xaml
    /// </summary>
    public partial class LegalAgreementControl : UserControl, IOverlayContent
    {
        /// <summary>
        /// The default value is null, and OnAgreementsChanged runs on each change of value.
        /// </summary>
        public static readonly DependencyProperty AgreementsProperty
            = DependencyProperty.Register("Agreements", typeof(IEnumerable<LegalAgreement>),
            typeof(LegalAgreementControl), new UIPropertyMetadata(null, OnAgreementsChanged));

        public LegalAgreementControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Once accept is disabled, Cancel is the only button answer left.
        /// </summary>
        public void DisableAccept()
        {
            AcceptButton.IsEnabled = false;
        }

        /// <summary>
        /// True if accepted, false if not accepted (or null if overlay closed)
        /// </summary>
        public bool? Accepted { get; private set; }

        #region IOverlayContent Members

        /// <summary>
        /// Gets or sets the object handling the overlay the content
        /// control is inside
        /// </summary>
        public IOverlay Overlay { get; set; }

        #endregion

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            // Accepted is set before the overlay closes, so code that reacts to the close can read
            // it.
            Accepted = true;
            if (Overlay != null)
            {
                Overlay.Close(false);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Accepted = false;
            if (Overlay != null)
            {
                Overlay.Close(false);
            }
        }

        public IEnumerable<LegalAgreement> Agreements
        {
            get { return (IEnumerable<LegalAgreement>)GetValue(AgreementsProperty); }
            set { SetValue(AgreementsProperty, value); }
        }

        private static void OnAgreementsChanged(
            DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var legal = depObj as LegalAgreementControl;
            // A null value clears the tabs.
            legal.agreementsTab.ItemsSource = e.NewValue as IEnumerable<LegalAgreement>;                
        }
    }
}
