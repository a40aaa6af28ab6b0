using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
    /// <summary>
    /// Interaction logic for FTPExportView.xaml
    /// </summary>
    public partial class FTPExportView : UserControl
    {
        public FTPExportView()
        {
            InitializeComponent();

            // Set up the FTP Selector layouts. Both host as well as target have to be qualified as FrameworkElements
            // as content control hides layout information. This is done only once DataContext is set as DataContext
            // is reset due to the MainAdminWindow
            DataContextChanged += LogSettingsControl_DataContextChanged;
        }

        /// <summary>
        /// Handlers run on every DataContext change, so the settings are rebuilt for each new view
        /// model; a null or other type is skipped.
        /// </summary>
        void LogSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Candidate placements for the selector popup, in order: below, above, left, then
            // centred as the last resort. All four anchor to ftpSelector, which is typed as
            // FrameworkElement for layout.
            ViewModel.FTPDisplaySettings =
                new[]
                {
                    new System.Tuple<FrameworkElement, ILayoutTranslator> (ftpSelector, new LayoutBelow {Horizontal = AlignHorizontal.Right}),
                    new System.Tuple<FrameworkElement, ILayoutTranslator> (ftpSelector, new LayoutAbove {Horizontal = AlignHorizontal.Right}),
                    new System.Tuple<FrameworkElement, ILayoutTranslator> (ftpSelector, new LayoutLeft {Vertical = AlignVertical.Center}),
                    new System.Tuple<FrameworkElement, ILayoutTranslator> (ftpSelector, new AbsoluteCenter())
                };
        }

        private void ftpSelector_Create(object sender, RoutedEventArgs e)
        {
            ViewModel.CreateFTP();
        }

        private void ftpSelector_EditObject(object sender, MvvmPearls.Controls.EditObjectEventArgs e)
        {
            ViewModel.EditCurrentFTP();
        }

        public FTPExportViewModel ViewModel { get { return DataContext as FTPExportViewModel; } }
    }
}
