/*
 * Supplies the view model with placement choices for two pop-up parts of the SMTP export settings
 * view, and forwards the selector's create and edit requests to that view model. Placement is set
 * again on every data context change, so a newly assigned SMTPExportViewModel always receives
 * candidates tied to this view's own controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
    /// <summary>
    /// Interaction logic for SMTPExportView.xaml
    /// </summary>
    public partial class SMTPExportView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SMTPExportView"/> class.
        /// </summary>
        public SMTPExportView()
        {
            this.InitializeComponent();

            // Placement can only be handed over once a view model is present, so it is done when
            // the DataContext changes rather than in the constructor.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(LogSettingsControl_DataContextChanged);
        }

        private void LogSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = ViewModel;
            // A DataContext that is null or of another type gives no view model, and nothing is
            // assigned.
            if (vm == null)
            {
                return;
            }

            // Each array pairs the same control with four layout translators: below and above with
            // right alignment, to the left centred vertically, and centred in the host area.
            vm.SMTPExportDisplaySettings = new Tuple<FrameworkElement, ILayoutTranslator>[]
                {
                    Tuple.Create(smtpSelector as FrameworkElement, (ILayoutTranslator)new LayoutBelow{Horizontal = AlignHorizontal.Right}),
                    Tuple.Create(smtpSelector as FrameworkElement, (ILayoutTranslator)new LayoutAbove{Horizontal = AlignHorizontal.Right}),
                    Tuple.Create(smtpSelector as FrameworkElement, (ILayoutTranslator)new LayoutLeft{Vertical = AlignVertical.Center}),
                    Tuple.Create(smtpSelector as FrameworkElement, (ILayoutTranslator)new AbsoluteCenter()),
                };

            vm.ExportMessageDisplaySettings = new Tuple<FrameworkElement, ILayoutTranslator>[]
                {
                    Tuple.Create(exportMsgSettings as FrameworkElement, (ILayoutTranslator)new LayoutBelow{Horizontal = AlignHorizontal.Right}),
                    Tuple.Create(exportMsgSettings as FrameworkElement, (ILayoutTranslator)new LayoutAbove{Horizontal = AlignHorizontal.Right}),
                    Tuple.Create(exportMsgSettings as FrameworkElement, (ILayoutTranslator)new LayoutLeft{Vertical = AlignVertical.Center}),
                    Tuple.Create(exportMsgSettings as FrameworkElement, (ILayoutTranslator)new AbsoluteCenter()),
                };
        }

        /// <summary>
        /// Both handlers call through ViewModel and so expect the DataContext to be an
        /// SMTPExportViewModel when the selector raises the event.
        /// </summary>
        private void smtpSelector_Create(object sender, RoutedEventArgs e)
        {
            ViewModel.CreateSMTPExportProfile();
        }

        private void smtpSelector_EditObject(object sender, MvvmPearls.Controls.EditObjectEventArgs e)
        {
            ViewModel.EditCurrentSMTPExport();
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public SMTPExportViewModel ViewModel
        {
            get
            {
                return this.DataContext as SMTPExportViewModel;
            }
        }
    }
}
