/*
 * Code-behind for the function map control. After the XAML loads, it hands the Mapper element to
 * the row converter resource and shares its name scope with the map menu. It keeps a DebugComplete
 * subscription that follows DataContext changes. The Debug toggle drives the debug cycle: checking
 * it requests a run unless results are already showing, unchecking clears them, and the completion
 * event sets the toggle to the run's success.
 */
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Interaction logic for FunctionMapView.xaml
    /// </summary>
    public partial class FunctionMapView : UserControl
    {
        public FunctionMapView()
        {
            InitializeComponent();

            (this.FindResource("rowConv") as PointToRowConverter).Mapper = Mapper;
            // Giving mapMenu this control's name scope lets element names used inside the menu
            // resolve to elements declared in this control.
            NameScope.SetNameScope(mapMenu, NameScope.GetNameScope(this));

            DataContextChanged += FunctionMapView_DataContextChanged;
        }

        private void FunctionMapView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVM = e.OldValue as FunctionMapVM;
            // Unsubscribing stops a replaced view model from still driving this control's Debug
            // toggle.
            if (oldVM != null)
            {
                oldVM.DebugComplete -= OnDebugComplete;
            }

            var newVM = e.NewValue as FunctionMapVM;
            if (newVM != null)
            {
                newVM.DebugComplete += OnDebugComplete;
            }
        }

        public FunctionMapVM ViewModel { get => DataContext as FunctionMapVM; }

        private void FunctoidBtn_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenFunctoidToolbox();
        }

        private void Debug_Checked(object sender, RoutedEventArgs e)
        {
            FunctionMapVM vm = ViewModel;
            // The guard keeps a Checked event from requesting another run while debug results are
            // already shown.
            if (!vm.ShowingDebug)
            {
                vm.RequestDebug();
            }
        }

        private void Debug_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearDebug();
        }

        private void OnDebugComplete(object sender, DebugCompleteEventArgs e)
        {
            // A failed run sets IsChecked to false. If the toggle was checked, that raises
            // Unchecked, which calls ClearDebug.
            Debug.IsChecked = e.Success;
        }
    }
}
