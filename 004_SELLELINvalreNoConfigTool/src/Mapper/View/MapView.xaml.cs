/*
 * Hosts a map editor whose code-behind gives the rowConv converter resource the named Mapper
 * element and shares this control's name scope with mapMenu. It also exposes that mapper and the
 * data context typed as UniDirMapVM.
 */
using System.Windows;
using System.Windows.Controls;

using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;




namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Interaction logic for MapView.xaml
    /// </summary>
    public partial class MapView : UserControl
    {




        public MapView()
        {
            InitializeComponent();

            (FindResource("rowConv") as PointToRowConverter).Mapper = Mapper;

            // Lets names used inside mapMenu resolve against this control's names.
            NameScope.SetNameScope(mapMenu, NameScope.GetNameScope(this));
        }
        

        public void SetDataContext(UniDirMapVM vm)
        {
            DataContext = vm;
        }



        public UnidirectionalMapper UniMapper => Mapper;

        public UniDirMapVM ViewModel => DataContext as UniDirMapVM;

        public bool CancelLogicClick() => Mapper.CancelLogicClick();




    }



}
