/*
 * Code-behind for the one-directional map view. The constructor hands the named Mapper to the
 * rowConv converter and shares the name scope with mapMenu. Each data context change moves the
 * DebugComplete subscription to the new UniDirMapVM.
 */
using System.Windows;
using System.Windows.Controls;

using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;



namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Interaction logic for UniDirMapView.xaml
    /// </summary>
    public partial class UniDirMapView : UserControl
    {

        public UniDirMapView()
        {
            InitializeComponent();

            (FindResource("rowConv") as PointToRowConverter).Mapper = Mapper;

            NameScope.SetNameScope(mapMenu, NameScope.GetNameScope(this));

            DataContextChanged += UniDirMapView_DataContextChanged;
        }

        private void UniDirMapView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching first stops a replaced model from updating the Debug toggle through
            // OnDebugComplete. A context that is not a UniDirMapVM is skipped on either side.
            if (e.OldValue is UniDirMapVM oldModel)
            {
                oldModel.DebugComplete -= OnDebugComplete;
            }

            if (e.NewValue is UniDirMapVM newModel)
            {
                newModel.DebugComplete += OnDebugComplete;
            }
        }

        public UniDirMapVM ViewModel => DataContext as UniDirMapVM;
    }



}
