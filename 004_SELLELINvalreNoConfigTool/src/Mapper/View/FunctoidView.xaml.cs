/*
 * Code-behind for a functoid box on the map canvas. It decides what a mouse press does: start a
 * parameter connection, move the whole selection, or move only this functoid. It measures how wide
 * a functoid renders from its text, and it overrides point and geometry hit testing so the whole
 * control is reported instead of its parts. It also locates the parameter view for a parameter
 * view model and opens the editor pane for user-defined functoids, passing in the map's last debug
 * values. m_hitParam and m_intDetails are scratch fields filled by hit-test callbacks during a
 * single call.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Interaction logic for FunctoidView.xaml
    /// </summary>
    public partial class FunctoidView : UserControl, IMapItemView
    {
        public const double GRID_OFFSET = 3;

        private bool m_hit;
        /// <summary>
        /// Font settings of the name text, used so measured widths match the rendered title.
        /// </summary>
        private FontDetails m_details;
        private FunctoidParamView m_hitParam;
        private List<IntersectionDetail> m_intDetails;

        public FunctoidView()
        {
            InitializeComponent();
            NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
            // Read after InitializeComponent, since the name TextBlock exists only once the XAML
            // has loaded.
            FontFamily fontFamily = (FontFamily)name.GetValue(TextBlock.FontFamilyProperty);
            FontStyle fontStyle = (FontStyle)name.GetValue(TextBlock.FontStyleProperty);
            FontWeight fontWeight = (FontWeight)name.GetValue(TextBlock.FontWeightProperty);
            FontStretch fontStretch = (FontStretch)name.GetValue(TextBlock.FontStretchProperty);
            double fontSize = (double)name.GetValue(TextBlock.FontSizeProperty);
            m_details = new FontDetails(fontFamily, fontStyle, fontWeight, fontStretch, fontSize);

            Focusable = true;
        }

        private void FuncView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FunctoidViewModel vm = e.NewValue as FunctoidViewModel;
            if (vm != null)
            {
                // Only a right-to-left map changes the layout: inputs move to column 2 and outputs
                // to column 0. Otherwise the XAML columns stay.
                if (vm.Map != null)
                {
                    if (vm.Map.RightToLeftMap)
                    {
                        Inputs.SetValue(Grid.ColumnProperty, 2);
                        Outputs.SetValue(Grid.ColumnProperty, 0);
                    }
                }
            }
        }

        public MapItemViewModel ItemViewModel => DataContext as MapItemViewModel;

        public FunctoidViewModel ViewModel => DataContext as FunctoidViewModel;

        /// <summary>
        /// Try and find the connection action type
        /// </summary>
        /// <param name="mouse"></param>
        /// <returns></returns>
        public MouseMapAction GetAction(Mapper mapper, Point mouse)
        {
            // Cleared first because GetHit only assigns it when a parameter view is reported.
            m_hitParam = null;
            // The walk ends at the first FunctoidView or FunctoidParamView reported. Only a
            // parameter view is recorded.
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(GetHit), new PointHitTestParameters(mouse));

            // The point must also lie near the connect square, so a press elsewhere on a parameter
            // row falls through to a move.
            if (m_hitParam != null && m_hitParam.HitConnectSquare(TranslatePoint(mouse, m_hitParam)))
            {
                // The flag passed tells the action whether the connection starts from an input
                // parameter.
                return new CreateParamConnectAction(mapper, m_hitParam.ConnectItem, m_hitParam.ViewModel.InputParam);
            }

            // If any selected item sits in another column that is not a CONNECTION column, the
            // whole selection moves. For example, selecting this functoid together with a field in
            // another column gives MoveItemsAction; otherwise only this functoid moves.
            if (mapper.ViewModel.SelectedItems.Any(item => item.Column != ViewModel.Column && item.Column.Type != MapColumn.ColumnType.CONNECTION))
            {
                return new MoveItemsAction(mapper);
            }
            else
            {
                return new MoveFunctoidAction(mapper, mapper.ViewModel.Config, this.ViewModel);
            }
        }

        private HitTestResultBehavior GetHit(HitTestResult result)
        {
            if (result.VisualHit is FunctoidView)
            {
                return HitTestResultBehavior.Stop;
            }
            else if (result.VisualHit is FunctoidParamView)
            {
                m_hitParam = result.VisualHit as FunctoidParamView;
                return HitTestResultBehavior.Stop;
            }
            else
            {
                return HitTestResultBehavior.Continue;
            }
        }

        /// <summary>
        /// Uses the same hit test as GetAction. It returns false on a connect square, so the press
        /// starts a connection instead of a selection, and true anywhere else.
        /// </summary>
        public bool CanSelect(Mapper mapper, Point mouse)
        {
            m_hitParam = null;
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(GetHit), new PointHitTestParameters(mouse));

            // if we hit a param return false
            if (m_hitParam != null && m_hitParam.HitConnectSquare(TranslatePoint(mouse, m_hitParam)))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public FunctoidViewModel GetWidest(IEnumerable<FunctoidViewModel> vms)
        {
            if (vms == null)
            {
                throw new ArgumentNullException("vms");
            }

            FunctoidViewModel widest = null;
            // An empty sequence returns null. Ties keep the earlier item. Example: A at X=10
            // measuring 50 gives 60 and B at X=30 measuring 20 gives 50, so A wins.
            double maxWidth = -1;

            foreach (FunctoidViewModel vm in vms)
            {
                double width = MeasureRelativeWidth(vm) + vm.X;
                if (width > maxWidth)
                {
                    widest = vm;
                    maxWidth = width;
                }
            }

            return widest;
        }

        public double MeasureRelativeWidth(FunctoidViewModel vm)
        {
            // The result is the larger of the title width and the widest input row plus the widest
            // output row, each row being name width plus type description width. Example: title
            // 80, inputs max 30+20=50, outputs max 40+10=50, giving max(80, 100) = 100. Missing or
            // empty parameter lists count as 0.
            double name = VisualUtility.MeasureText(m_details, vm.TypeName).Width;
            double width1 = vm.InputParams != null && vm.InputParams.Any() ? vm.InputParams.Max(param =>
                VisualUtility.MeasureText(m_details, param.Name).Width + VisualUtility.MeasureText(m_details, param.TypeDescription).Width) : 0;
            double width2 = vm.OutputParams != null && vm.OutputParams.Any() ? vm.OutputParams.Max(param =>
                VisualUtility.MeasureText(m_details, param.Name).Width + VisualUtility.MeasureText(m_details, param.TypeDescription).Width) : 0;
            return Math.Max(name, width1 + width2);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Same scheme as the parameter view: the flag is reset, and the first child hit makes
            // the whole control the result.
            m_hit = false;
            for (int i = 0; i < this.VisualChildrenCount; i++)
            {
                VisualTreeHelper.HitTest(this.GetVisualChild(i), null, new HitTestResultCallback(PntHitTestResults), hitTestParameters);
                if (m_hit)
                {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
            }
            return null;
        }

        private HitTestResultBehavior PntHitTestResults(HitTestResult result)
        {
            if (result != null && result.VisualHit != null)
            {
                m_hit = true;
            }

            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// Combines the children's intersection details. Any FullyContains wins, then FullyInside
        /// when every hit child reports it, then any Intersects; otherwise no result.
        /// </summary>
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            // A new list per call, so details from earlier geometry tests never mix in.
            m_intDetails = new List<IntersectionDetail>();

            // check all the children
            for (int i = 0; i < this.VisualChildrenCount; i++)
            {
                VisualTreeHelper.HitTest(this.GetVisualChild(i), null, new HitTestResultCallback(GeoHitTestResults), hitTestParameters);
            }

            if (m_intDetails.Any(detail => detail == IntersectionDetail.FullyContains))
            {
                return new GeometryHitTestResult(this, IntersectionDetail.FullyContains);
            }

            // This check only applies when no child is fully held. With no child hits no part was
            // touched, so an empty list does not report FullyInside.
            if (m_intDetails.Count > 0 && m_intDetails.All(detail => detail == IntersectionDetail.FullyInside))
            {
                return new GeometryHitTestResult(this, IntersectionDetail.FullyInside);
            }

            if (m_intDetails.Any(detail => detail == IntersectionDetail.Intersects))
            {
                return new GeometryHitTestResult(this, IntersectionDetail.Intersects);
            }

            return null;
        }

        private HitTestResultBehavior GeoHitTestResults(HitTestResult result)
        {
            GeometryHitTestResult geoResult = result as GeometryHitTestResult;
            if (geoResult != null && geoResult.VisualHit != null)
            {
                m_intDetails.Add(geoResult.IntersectionDetail);
            }

            // Continue, unlike the point test, so every child's detail is gathered before
            // combining.
            return HitTestResultBehavior.Continue;
        }

        public FunctoidParamView GetParamView(FunctoidParamVM param)
        {
            // The parameter's InputParam flag picks the Inputs or Outputs list. Null is returned
            // when no container has been generated for the item or the presenter has no child yet.
            if (param.InputParam && Inputs.ItemContainerGenerator.ContainerFromItem(param) is ContentPresenter presenter && VisualTreeHelper.GetChildrenCount(presenter) > 0)
            {
                return VisualTreeHelper.GetChild(presenter, 0) as FunctoidParamView;
            }
            else if(!param.InputParam && Outputs.ItemContainerGenerator.ContainerFromItem(param) is ContentPresenter presenter2 && VisualTreeHelper.GetChildrenCount(presenter2) > 0)
            {
                return VisualTreeHelper.GetChild(presenter2, 0) as FunctoidParamView;
            }

            return null;
        }

        #region Custom Functoids

        private void FuncView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditFunctoid(); ;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditFunctoid();
        }

        public void EditFunctoid()
        {
            // Only user-defined functoids open an editor; for all others this does nothing.
            if (this.ViewModel != null && this.ViewModel.IsUserFunctoid)
            {
                FunctoidViewModel vm = this.ViewModel;
                if (vm.Map != null)
                {
                    // With a display name the pane title becomes "DisplayName\TypeName". For
                    // example, map "Main" and functoid "Calc" give "Main\Calc"; without one it is
                    // just the type name.
                    string typeName = string.IsNullOrEmpty(vm.Map.DisplayName) ? vm.Functoid.TypeName 
                        : string.Format("{0}\\{1}", vm.Map.DisplayName, vm.Functoid.TypeName);
                    ViewPane pane = AppContainer.layout.OpenUserFunctoidPane(vm.Functoid.TypeName, vm.Map.Scope, vm.Map.FunctoidPath, vm.Name, 
                        typeName, false);
                    // Pushes the map's last debug values into the opened editor so it shows the
                    // same debug state.
                    UpdateFunctoidPaneWithValues(pane, vm.Map.LastDebugValues);
                }
                else
                {
                    // Without a map there is no scope, path or debug data, so the pane opens by
                    // type name only.
                    AppContainer.layout.OpenUserFunctoidPane(vm.Functoid.TypeName, false);
                }
            }
        }

        private void UpdateFunctoidPaneWithValues(ViewPane pane, Dictionary<string, string> values)
        {
            // Nothing is updated when the pane was not opened or the map has no debug values.
            if (pane != null && values != null)
            {
                EditDialog dialog = pane.Content as EditDialog;
                // Values reach only an editor whose content is a UserDefFuncMapView with a view
                // model.
                if (dialog.EditableContent is UserDefFuncMapView userDefMap)
                {
                    if (userDefMap.ViewModel != null)
                    {
                        userDefMap.ViewModel.UpdateWithDebugValues(values);
                    }
                }
            }
        }
        #endregion
    }
}
