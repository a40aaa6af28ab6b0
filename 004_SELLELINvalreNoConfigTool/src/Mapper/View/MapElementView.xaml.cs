/*
 * A WPF view for one map element. It wraps a MapCtrl, named ctrl, whose DataContext is expected to
 * be a MapElementViewModel. It subscribes to the view model's property changes and raises
 * RequestRefresh when the name or the type text changes. Mouse presses are resolved into connect,
 * move-element or move-items actions by testing enlarged boxes around the connector elements.
 * Width helpers measure name and type text with the label's font, plus connector widths measured
 * once in the static constructor. Both hit-test overrides collect hits on child visuals and report
 * them as hits on this control as a whole.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System;
using System.Windows;
using System.Collections.Generic;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
	/// <summary>
	/// Interaction logic for MapElementView.xaml
	/// </summary>
	public partial class MapElementView : UserControl, IMapItemView, IRequestRefresh, IConnectItemView
	{
		/// <summary>
		/// Margin, in device-independent units, added on every side of a connector's box so that
		/// clicks just outside it still count.
		/// </summary>
		const int HIT_OFFSET = 8;

		/// <summary>
		/// Font of NameLabel, captured so that text measurement matches what the label renders.
		/// </summary>
		private FontDetails m_details;
		/// <summary>
		/// Shared by all instances and set once by the static constructor.
		/// </summary>
		private static double _inputWidth;
		private static double _outputWidth;
		/// <summary>
		/// Scratch flag written by PntHitTestResults during a point hit test and read by
		/// HitTestCore.
		/// </summary>
		private bool m_hit;
		private bool rightToLeftMap;
		private List<IntersectionDetail> m_intDetails;

		public bool RightToLeftMap
		{
			get { return rightToLeftMap; }
			set
			{
				rightToLeftMap = value;
			}
		}

		static MapElementView()
		{
			// A temporary instance is measured with unlimited space and arranged at its desired
			// size, so that the connector elements have an ActualWidth to read. These widths
			// reflect the control's default state.
			MapElementView controlInstance = new MapElementView();
			controlInstance.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			controlInstance.Arrange(new Rect(0, 0, controlInstance.DesiredSize.Width, controlInstance.DesiredSize.Height));
			_inputWidth = controlInstance.ctrl.Input.ActualWidth;
			_outputWidth = controlInstance.ctrl.Output.ActualWidth;
		}

		public MapElementView()
		{
			InitializeComponent();
			// A ContextMenu is not part of the visual tree, so it is given this control's name
			// scope to let it resolve names defined here.
			NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));

			FontFamily fontFamily = (FontFamily)ctrl.NameLabel.GetValue(TextBlock.FontFamilyProperty);
			FontStyle fontStyle = (FontStyle)ctrl.NameLabel.GetValue(TextBlock.FontStyleProperty);
			FontWeight fontWeight = (FontWeight)ctrl.NameLabel.GetValue(TextBlock.FontWeightProperty);
			FontStretch fontStretch = (FontStretch)ctrl.NameLabel.GetValue(TextBlock.FontStretchProperty);
			double fontSize = (double)ctrl.NameLabel.GetValue(TextBlock.FontSizeProperty);

			m_details = new FontDetails(fontFamily, fontStyle, fontWeight, fontStretch, fontSize);

			//need focusable so elements can receive keyboard
			this.Focusable = true;
			DataContextChanged += MapElementView_DataContextChanged;
		}

		private void MapElementView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Unsubscribes from the old model first, so a reused view no longer refreshes for a
			// model it no longer shows.
			INotifyPropertyChanged oldValue = e.OldValue as INotifyPropertyChanged;
			if (oldValue != null)
			{
				oldValue.PropertyChanged -= DataPropertyChanged;
			}

			INotifyPropertyChanged newValue = e.NewValue as INotifyPropertyChanged;
			if (newValue != null)
			{
				newValue.PropertyChanged += DataPropertyChanged;
			}

			if (ViewModel != null)
			{
				// Copies the direction into the inner MapCtrl, which switches its connectors to
				// the mirrored elements.
				rightToLeftMap = ViewModel.RightToLeftMap;
				ctrl.RightToLeftMap = rightToLeftMap;
			}
		}

		private void DataPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Only these two properties change the element's measured width, so only they
				// request a refresh. Other property names are ignored.
				case "Name":
				case "TypeDescription":
					if (RequestRefresh != null)
						RequestRefresh(this);
					break;
			}
		}

		#region IConnectItemView Members
		public IConnectItem ConnectItem
		{
			get { return DataContext as IConnectItem; }
		}

		public MapItemViewModel ItemViewModel
		{
			get { return DataContext as MapItemViewModel; }
		}

		public MapElementViewModel ViewModel
		{
			get { return DataContext as MapElementViewModel; }
		}

		public MouseMapAction GetAction(Mapper mapper, Point mouse)
		{
			// Expects DataContext to be a MapElementViewModel. The input connector is tested
			// first, then the output connector, then movement, so a press on a connector starts a
			// connection instead of a move.
			if (ViewModel.CanInConnect && TestCreateConnection(ctrl.Input, this.TranslatePoint(mouse, ctrl.Input)))
				return new CreateElemConnectAction(mapper, this, ViewModel, true);

			if (ViewModel.CanOutConnect && TestCreateConnection(ctrl.Output, this.TranslatePoint(mouse, ctrl.Output)))
				return new CreateElemConnectAction(mapper, this, ViewModel, false);

			//allow if any selected item is NOT a connection, and NOT in same column
			if (mapper.ViewModel.SelectedItems.Any(item => item.Column != this.ViewModel.Column
				&& item.Column.Type != MapColumn.ColumnType.CONNECTION))
			{
				return new MoveItemsAction(mapper);
			}
			else
				return new MoveElementsAction(mapper, this, ViewModel);
		}

		public bool CanSelect(Mapper mapper, Point mouse)
		{
			// Uses the same connector tests as GetAction, so a press that starts a connection
			// never selects the item.
			if (ViewModel.CanInConnect && TestCreateConnection(ctrl.Input, this.TranslatePoint(mouse, ctrl.Input)))
				return false;
			if (ViewModel.CanOutConnect && TestCreateConnection(ctrl.Output, this.TranslatePoint(mouse, ctrl.Output)))
				return false;

			return true;
		}

		private bool TestCreateConnection(FrameworkElement elem, Point mouse)
		{
			// The mouse point is in the element's own coordinates. For an element 10 wide, X from
			// -8 to 18 counts as a hit.
			return mouse.X >= -HIT_OFFSET && mouse.X <= elem.ActualWidth + HIT_OFFSET
				&& mouse.Y >= -HIT_OFFSET && mouse.Y <= elem.ActualHeight + HIT_OFFSET;
		}

		/// <summary>
		/// Gets a point at the center of the incoming side in coordinate space
		/// of this element.
		/// </summary>
		/// <returns></returns>
		public Point GetInPoint()
		{
			// Uses the connector's Width and Height, not ActualWidth, to find its centre, then
			// converts that point into this control's coordinates.
			Point input = new Point(ctrl.Input.Width / 2, ctrl.Input.Height / 2);
			return ctrl.Input.TranslatePoint(input, this);
		}

		/// <summary>
		/// Gets a point at the center of the outgoing side in coordinate space
		/// of this element.
		/// </summary>
		/// <returns></returns>
		public Point GetOutPoint()
		{
			Point output = new Point(ctrl.Output.Width / 2, ctrl.Output.Height / 2);
			return ctrl.Output.TranslatePoint(output, this);
		}

		public UIElement Me
		{
			get { return this; }
		}
		#endregion

		#region IConnectItemView Members
		public Vector GetConnectionOffset(bool isInput)
		{
			// The sides are reversed: isInput true returns the centre of the Output connector, and
			// false returns the Input connector, each as an offset from this control's origin.
			if (isInput)
			{
				Point output = new Point(ctrl.Output.Width / 2, ctrl.Output.Height / 2);
				Point relative = ctrl.Output.TranslatePoint(output, this);
				return new Vector(relative.X, relative.Y);
			}
			else
			{
				Point input = new Point(ctrl.Input.Width / 2, ctrl.Input.Height / 2);
				Point relative = ctrl.Input.TranslatePoint(input, this);
				return new Vector(relative.X, relative.Y);
			}
		}

		public MapElementViewModel GetWidest(IEnumerable<MapElementViewModel> vms, out double relativeWidth)
		{
			if (vms == null)
				throw new ArgumentNullException("vms");

			MapElementViewModel widest = null;
			// Starting at -1 makes the first model win even if it measures 0 wide. Ties keep the
			// earlier model, and an empty sequence returns null with -1.
			relativeWidth = -1;

			foreach (MapElementViewModel vm in vms)
			{
				double width = MeasureRelativeWidth(vm);
				if (width > relativeWidth)
				{
					widest = vm;
					relativeWidth = width;
				}
			}

			return widest;
		}

		public double MeasureRelativeWidth(MapElementViewModel vm)
		{
			// For example, a name 40 wide and a type text 20 wide, with both connectors 10 wide
			// each, give 40 + 20 + 10 + 10 = 80.
			double sides = 0;
			if (vm.CanInConnect)
				sides += _inputWidth;
			if (vm.CanOutConnect)
				sides += _outputWidth;

			return VisualUtility.MeasureText(m_details, vm.Name).Width
				+ VisualUtility.MeasureText(m_details, vm.TypeDescription).Width + sides;
		}
		#endregion

		/// <summary>
		/// Used for the point hit testing, to test if a click hits this control
		/// </summary>
		/// <param name="hitTestParameters"></param>
		/// <returns></returns>
		protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
		{
			// Reset on every test because the callback only ever sets the flag.
			m_hit = false;

			for (int i = 0; i < VisualChildrenCount; i++)
			{
				VisualTreeHelper.HitTest(GetVisualChild(i), null,
						   new HitTestResultCallback(PntHitTestResults),
						   (HitTestParameters)hitTestParameters);

				if (m_hit)
					return new PointHitTestResult(this, hitTestParameters.HitPoint);
			}

			return null;
		}

		private HitTestResultBehavior PntHitTestResults(HitTestResult result)
		{
			if (result == null || result.VisualHit == null)
				return HitTestResultBehavior.Stop;

			// The first real hit is enough, so the search stops.
			m_hit = true;
			return HitTestResultBehavior.Stop;
		}

		/// <summary>
		/// This hit test is used for the rubber band selection, 
		/// to decide whether this control will be selected.
		/// </summary>
		/// <param name="hitTestParameters"></param>
		/// <returns></returns>
		protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
		{
			// Rebuilt on each geometry test. GeoHitTestResults fills it from every child.
			m_intDetails = new List<IntersectionDetail>();

			for (int i = 0; i < VisualChildrenCount; i++)
			{
				VisualTreeHelper.HitTest(GetVisualChild(i), null,
						   new HitTestResultCallback(GeoHitTestResults),
						   (HitTestParameters)hitTestParameters);
			}

			// Priority order: any part fully enclosing the selection geometry wins, then all parts
			// inside it, then any intersection. If nothing was hit, null means not selected.
			if (m_intDetails.Any(d => d == IntersectionDetail.FullyContains))
				return new GeometryHitTestResult(this, IntersectionDetail.FullyContains);

			// Fully inside only when every part reported inside; with no parts reported, no part
			// was touched, so an empty list does not return FullyInside.
			if (m_intDetails.Count > 0 && m_intDetails.All(d => d == IntersectionDetail.FullyInside))
				return new GeometryHitTestResult(this, IntersectionDetail.FullyInside);
			
			if (m_intDetails.Any(d => d == IntersectionDetail.Intersects))
				return new GeometryHitTestResult(this, IntersectionDetail.Intersects);

			return null;
		}

		private HitTestResultBehavior GeoHitTestResults(HitTestResult result)
		{
			GeometryHitTestResult geo = result as GeometryHitTestResult;

			if (geo == null || geo.VisualHit == null)
				return HitTestResultBehavior.Continue;

			m_intDetails.Add(geo.IntersectionDetail);
			// Continues so that every hit part contributes its intersection detail.
			return HitTestResultBehavior.Continue;
		}


		#region IRequestRefresh Members
		/// <summary>
		/// Raised with this view as the argument when the bound name or type description changes.
		/// </summary>
		public event Action<object> RequestRefresh;
		#endregion
	}
}
