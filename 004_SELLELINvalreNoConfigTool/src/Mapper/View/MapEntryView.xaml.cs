/*
 * Draws one mapping connection as a line between the view model's start and end points, with an
 * input debug label placed near the start point. When the DataContext changes, the control unhooks
 * from the old MapEntryViewModel, registers itself with the new one, and then follows its
 * StartPoint and EndPoint changes and its debug events to move the line and show or hide the
 * label. GetAction first hit-tests the mapper for another item view under the mouse and hands the
 * action to it; if none is found, it adjusts whichever end of this connection is nearer. The
 * control's own hit tests treat the stroked line as its only hit area.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Interaction logic for MapEntryView.xaml
    /// </summary>
    public partial class MapEntryView : UserControl, IMapItemView
    {
        /// <summary>
        /// Radius of the circle drawn around the mouse point for point hit testing, so a point
        /// within about 3 units of the stroke's edge still counts as a hit.
        /// </summary>
        private const int HIT_OFFSET = 3;

        public MapEntryView()
        {
            InitializeComponent();
            Focusable = true;

            DataContextChanged += MapEntryView_DataContextChanged;

            // set the parent Namespace so we can find elements in debugMenu with x:Name=
            NameScope.SetNameScope(debugMenu, NameScope.GetNameScope(this));
        }

        private void MapEntryView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model stops it from moving this view or keeping it
            // referenced after the view model is replaced.
            var oldContext = e.OldValue as MapEntryViewModel;
            if (oldContext != null)
            {
                oldContext.PropertyChanged -= EntryPropertyChanged;
                oldContext.DebugActivated -= OnDebugActivated;
                oldContext.DebugCleared -= OnDebugCleared;
            }

            m_vm = DataContext as MapEntryViewModel;

            if (m_vm != null)
            {
                m_vm.SetView(this);
            }

            if (m_vm != null)
            {
                // The debug events only report changes, so the label's starting visibility is read
                // from the current state.
                inputVal.Visibility = m_vm.HasInputDebugValue ? Visibility.Visible : Visibility.Collapsed;
                // The offset only matters for right-to-left maps, where it pushes the label
                // further left of the start point; this first placement uses no extra shift.
                UpdateLine(0.0);

                m_vm.PropertyChanged += EntryPropertyChanged;
                m_vm.DebugActivated += OnDebugActivated;
                m_vm.DebugCleared += OnDebugCleared;
            }
        }

        private void OnDebugActivated(object sender, EventArgs e)
        {
            inputVal.Visibility = Visibility.Visible;
        }

        private void OnDebugCleared(object sender, EventArgs e)
        {
            inputVal.Visibility = Visibility.Collapsed;
        }

        private void EntryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "StartPoint":
                case "EndPoint":
                    UpdateLine(35.0);
                    break;
            }
        }

        #region IMapItem

        public MapItemViewModel ItemViewModel => m_vm;

        public MouseMapAction GetAction(Mapper mapper, Point mouse)
        {
            // Cleared so that an item found by an earlier call is not reused.
            m_mapItem = null;

            // Walks the mapper's visuals at the mouse point; FilterHits and SaveResult together
            // keep the first item view that is not a MapEntryView.
            VisualTreeHelper.HitTest(mapper, FilterHits, SaveResult, new PointHitTestParameters(mouse));

            if (m_mapItem != null)
            {
                return m_mapItem.GetAction(mapper, TranslatePoint(mouse, m_mapItem as UIElement));
            }

            // The flag is true when the mouse is on the same side of the midpoint as the start
            // point, meaning the start end is nearer. For example, with X1=10 and X2=110 the
            // midpoint is 60, so mouse X 30 gives true and mouse X 90 gives false.
            double midpoint = (X1 + X2) / 2.0;

            // we're not near any item
            // adjust connection, choosing closest end to mouse point
            return new AdjustConnectionAction(mapper, ViewModel, (mouse.X <= midpoint) == (X1 <= X2));
        }

        /// <summary>
        /// Every MapEntryView is skipped together with its children, this control included, so
        /// connections never capture the hit. Other item views are tested without their children,
        /// so the reported hit is the item view itself. Any other visual is passed over, but its
        /// children are still searched.
        /// </summary>
        private HitTestFilterBehavior FilterHits(DependencyObject o)
        {
            var view = o as IMapItemView;
            if (view is MapEntryView)
            {
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }

            if (view != null)
            {
                return HitTestFilterBehavior.ContinueSkipChildren;
            }

            return HitTestFilterBehavior.ContinueSkipSelf;
        }

        /// <summary>
        /// Stops at the first hit that is an item view and records it for GetAction.
        /// </summary>
        private HitTestResultBehavior SaveResult(HitTestResult result)
        {
            var view = result.VisualHit as IMapItemView;
            if (view != null)
            {
                m_mapItem = view;
                return HitTestResultBehavior.Stop;
            }

            return HitTestResultBehavior.Continue;
        }

        public bool CanSelect(Mapper mapper, Point mouse) => true;

        #endregion IMapItem

        #region IMapEntryView

        public bool HasViewModel => ViewModel != null;

        public MapEntryViewModel ViewModel => m_vm;

        public void UpdateDebug(string value)
        {
            // A null or empty value leaves the label and line where they are.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            var fontSrc = new TextBlock();

            var typeface = new Typeface(
                fontSrc.FontFamily,
                fontSrc.FontStyle,
                fontSrc.FontWeight,
                fontSrc.FontStretch);

            var formattedText = new FormattedText(
                value,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                fontSrc.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                1);

            UpdateLine(35.0);
        }

        /// <summary>
        /// For a right-to-left map the label sits left of the start point: with X1=100 and an
        /// offset of 35, its left edge is 100-(12+35)=53. Otherwise its left edge is X1+8. The
        /// line's ends are copied from the view model, and both the line and the canvas are
        /// re-arranged.
        /// </summary>
        private void UpdateLine(double offset)
        {
            if (m_vm == null)
            {
                return;
            }

            if (m_vm.RightToLeftMap)
            {
                Canvas.SetLeft(inputVal, X1 - (12.0 + offset));
            }
            else
            {
                Canvas.SetLeft(inputVal, X1 + 8.0);
            }

            Canvas.SetTop(inputVal, Y1 - 9.0);

            line.X1 = X1;
            line.Y1 = Y1;
            line.X2 = X2;
            line.Y2 = Y2;
            line.InvalidateArrange();
            mapCanvas.InvalidateArrange();
        }

        /// <summary>
        /// Without a view model, every coordinate and point reads as zero.
        /// </summary>
        public double X1 => HasViewModel ? ViewModel.StartPoint.X : 0.0;

        public double X2 => HasViewModel ? ViewModel.EndPoint.X : 0.0;

        public double Y1 => HasViewModel ? ViewModel.StartPoint.Y : 0.0;

        public double Y2 => HasViewModel ? ViewModel.EndPoint.Y : 0.0;

        public Point Point1 => HasViewModel ? ViewModel.StartPoint : new Point();

        public Point Point2 => HasViewModel ? ViewModel.EndPoint : new Point();

        #endregion IMapEntryView

        #region HitTesting

        /// <summary>
        /// A hit means the small circle around the mouse touches the line drawn with the line's own
        /// stroke and thickness. Returning null lets hit testing pass through to whatever lies
        /// underneath.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            var mousePointGeom = new EllipseGeometry(hitTestParameters.HitPoint, HIT_OFFSET, HIT_OFFSET);

            var lineGeom = new LineGeometry(Point1, Point2);

            if (lineGeom.StrokeContainsWithDetail(new Pen(line.Stroke, line.StrokeThickness), mousePointGeom) != IntersectionDetail.Empty)
            {
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }

            return null;
        }

        /// <summary>
        /// Same stroke test for area hits, and the intersection detail is passed on in the result.
        /// </summary>
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            var lineGeom = new LineGeometry(Point1, Point2);
            var result = lineGeom.StrokeContainsWithDetail(new Pen(line.Stroke, line.StrokeThickness), hitTestParameters.HitGeometry);

            if (result != IntersectionDetail.Empty)
            {
                return new GeometryHitTestResult(this, result);
            }

            return null;
        }

        #endregion HitTesting

        private void CopyInput_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(ViewModel.FullInputDebugValue);
        }

        private MapEntryViewModel m_vm = null;

        /// <summary>
        /// Set only inside GetAction, by SaveResult.
        /// </summary>
        private IMapItemView m_mapItem = null;
    }

    /// <summary>
    /// Pairs an element with the rectangle it should be arranged into, so the arrange can be
    /// applied later; Arrange does nothing while Object is null.
    /// </summary>
    public class ArrangeObject
    {
        public ArrangeObject()
        {
        }

        public ArrangeObject(UIElement obj, Rect area)
        {
            Object = obj;
            Area = area;
        }

        public void Arrange()
        {
            if (Object != null)
            {
                Object.Arrange(Area);
            }
        }

        public override string ToString() => $"{Object}, {Area}";

        public UIElement Object { get; set; }

        public Rect Area { get; set; }
    }

    /// <summary>
    /// Carries the horizontal and vertical scroll offset changes, both fixed when the args are
    /// created.
    /// </summary>
    public class ScrollingEventArgs : EventArgs
    {
        public ScrollingEventArgs(double hChange, double vChange)
            : base()
        {
            HorizontalOffsetChange = hChange;
            VerticalOffsetChange = vChange;
        }

        public double HorizontalOffsetChange { get; private set; }

        public double VerticalOffsetChange { get; private set; }
    }
}
