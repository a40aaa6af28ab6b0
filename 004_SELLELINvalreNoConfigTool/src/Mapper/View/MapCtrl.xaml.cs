/*
 * Draws one mapped item as a bordered box with a name, a short type tag and optional input and
 * output connector elements. Each dependency property has a change callback that recomputes only
 * the visuals that depend on it: fill, border, text colour, type tag, tooltip, selection overlay
 * or connector visibility. The computed properties ItemColor, TypeDescription, ItemBorderColor,
 * TextColor and CalcToolTipValue read the current property values on every call, so the callbacks
 * and the constructor all share them. RightToLeftMap replaces the input and output fields with
 * their mirrored elements, and the Input and Output getters then return those.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Tools;
using static SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
	/// <summary>
	/// Interaction logic for MapCtrl.xaml
	/// </summary>
	public partial class MapCtrl : UserControl
	{
		/// <summary>
		/// Plain field, not a dependency property, so setting it raises no WPF change callback. The
		/// RightToLeftMap setter does the follow-up work itself.
		/// </summary>
		private bool rightToLeftMap;

		public MapCtrl()
		{
			// The named parts Bg, NameLabel, TypeDesc, SelectBg, input and output only exist after
			// this call, so every line below must run after it.
			InitializeComponent();

			//set initial color, colors change depending on type of connector
			Bg.Background = ItemColor;
			Bg.BorderBrush = ItemBorderColor;
			// Type defaults to null, so this first tooltip is null. NameLabel and TypeDesc stay
			// empty until ItemName or Type is actually changed, because WPF does not run change
			// callbacks for default values.
			this.ToolTip = CalcToolTipValue;
		}

		public bool RightToLeftMap
		{
			get { return rightToLeftMap; }
			set
			{
				// Stores the flag before recomputing, because both visibility helpers read
				// RightToLeftMap to decide whether to switch to input2 and output2.
				rightToLeftMap = value;
				SetInputVisibility(this);
				SetOutputVisibiltiy(this);
			}
		}

		#region Item Name property
		public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register("ItemName",
			typeof(string), typeof(MapCtrl), new UIPropertyMetadata("", OnItemNameChanged));
		public string ItemName
		{
			get { return (string)GetValue(ItemNameProperty); }
			set { SetValue(ItemNameProperty, value); }
		}
		private static void OnItemNameChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			MapCtrl ctrl = depObj as MapCtrl;
			// Copies the new name into the label. An empty string, which is the default, leaves
			// the label blank.
			ctrl.NameLabel.Text = ctrl.ItemName;
		}
		# endregion

		#region Type Property
		public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(DataType),
			typeof(MapCtrl), new UIPropertyMetadata(null, OnTypeChanged));
		public DataType Type
		{
			get { return (DataType)GetValue(TypeProperty); }
			set { SetValue(TypeProperty, value); }
		}
		private static void OnTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			MapCtrl ctrl = depObj as MapCtrl;
			// Type drives the fill (array, struct or plain), the type tag and the tooltip, so all
			// three are refreshed together.
			ctrl.Bg.Background = ctrl.ItemColor;
			ctrl.TypeDesc.Text = ctrl.TypeDescription;
			ctrl.ToolTip = ctrl.CalcToolTipValue;
		}
		#endregion

		#region ValueType Property
		public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType",
			typeof(ItemValueType), typeof(MapCtrl), new UIPropertyMetadata(ItemValueType.Item, OnValueTypeChanged));
		public ItemValueType ValueType
		{
			get { return (ItemValueType)GetValue(ValueTypeProperty); }
			set { SetValue(ValueTypeProperty, value); }
		}
		private static void OnValueTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			MapCtrl ctrl = depObj as MapCtrl;
			// Only the fill depends on ValueType. Constant, Macro and Parameter each have their
			// own fill unless BiDirectional overrides it.
			ctrl.Bg.Background = ctrl.ItemColor;
		}
		#endregion

		#region IsValid Property
		public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid",
			typeof(bool), typeof(MapCtrl), new UIPropertyMetadata(true, OnIsValidChanged));
		/// <summary>
		/// True indicates the type is valid
		/// </summary>
		public bool IsValid
		{
			get { return (bool)GetValue(IsValidProperty); }
			set { SetValue(IsValidProperty, value); }
		}
		private static void OnIsValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			MapCtrl ctrl = depObj as MapCtrl;
			// Validity changes the border (dark grey or red) and the tooltip, which switches
			// between the type text and ReasonInvalid.
			ctrl.Bg.BorderBrush = ctrl.ItemBorderColor;
			ctrl.ToolTip = ctrl.CalcToolTipValue;
		}
		#endregion

		#region ReasonInvalid Property
		public static readonly DependencyProperty ReasonInvalidProperty = DependencyProperty.Register("ReasonInvalid",
			typeof(string), typeof(MapCtrl), new UIPropertyMetadata(null, OnReasonInvalidChanged));
		/// <summary>
		/// Reason why the type is invalid, shown as tooltip
		/// </summary>
		public string ReasonInvalid
		{
			get { return (string)GetValue(ReasonInvalidProperty); }
			set { SetValue(ReasonInvalidProperty, value); }
		}
		private static void OnReasonInvalidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			(depObj as MapCtrl).ToolTip = (depObj as MapCtrl).CalcToolTipValue;
		}
		#endregion

		#region IsSelected Property
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
			typeof(bool), typeof(MapCtrl), new UIPropertyMetadata(false, OnIsSelectedChanged));
		/// <summary>
		/// True indicates the item is selected, and should be shown with a selection overlay
		/// </summary>
		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}
		private static void OnIsSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			MapCtrl ctrl = depObj as MapCtrl;
			// Hidden rather than Collapsed keeps the overlay's layout space, so selecting an item
			// does not change its size.
			ctrl.SelectBg.Visibility = ctrl.ShowSelectionOverlay ? Visibility.Visible : Visibility.Hidden;
			// Selected items use white text and unselected items use black, to contrast with the
			// overlay.
			ctrl.NameLabel.Foreground = ctrl.TextColor;
		}
		#endregion

		#region HasOutput Property
		public static readonly DependencyProperty HasOutputProperty = DependencyProperty.Register("HasOutput",
			typeof(bool), typeof(MapCtrl), new UIPropertyMetadata(true, OnHasOutputChanged));
		public bool HasOutput
		{
			get { return (bool)GetValue(HasOutputProperty); }
			set { SetValue(HasOutputProperty, value); }
		}
		private static void OnHasOutputChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			SetOutputVisibiltiy(depObj as MapCtrl);
		}

		private static void SetOutputVisibiltiy(MapCtrl ctrl)
		{
			// When right-to-left, the output field is replaced by output2. From then on, the
			// Output getter and every visibility update act on output2.
			if (ctrl.RightToLeftMap) 
			{
				ctrl.output = ctrl.output2;
			}

			// Collapsed removes the connector from layout, which changes the element's measured
			// width.
			ctrl.output.Visibility = ctrl.HasOutput ? Visibility.Visible : Visibility.Collapsed;
		}
		#endregion

		#region HasInput Property
		public static readonly DependencyProperty HasInputProperty = DependencyProperty.Register("HasInput",
			typeof(bool), typeof(MapCtrl), new UIPropertyMetadata(false, OnHasInputChanged));
		public bool HasInput
		{
			get { return (bool)GetValue(HasInputProperty); }
			set { SetValue(HasInputProperty, value); }
		}
		private static void OnHasInputChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			SetInputVisibility(depObj as MapCtrl);
		}

		private static void SetInputVisibility(MapCtrl ctrl)
		{
			// Same swap for the input side. After this, input refers to input2 and Input returns
			// it.
			if (ctrl.RightToLeftMap)
			{
				ctrl.input = ctrl.input2;
			}

			ctrl.input.Visibility = ctrl.HasInput ? Visibility.Visible : Visibility.Collapsed;
		}
		#endregion

		#region Input/Output Element
		/// <summary>
		/// Returns whichever input element is current: the original one, or input2 once
		/// right-to-left. Callers use it for hit testing and connection points.
		/// </summary>
		public FrameworkElement Input
		{
			get { return input; }
		}

		public FrameworkElement Output
		{
			get { return output; }
		}
		#endregion

		public static readonly DependencyProperty BiDirectionalProperty = DependencyProperty.Register("BiDirectional",
			typeof(bool), typeof(MapCtrl), new UIPropertyMetadata(false, OnBiDirectionalChanged));
		public bool BiDirectional
		{
			get { return (bool)GetValue(BiDirectionalProperty); }
			set { SetValue(BiDirectionalProperty, value); }
		}
		private static void OnBiDirectionalChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			MapCtrl ctrl = depObj as MapCtrl;
			ctrl.Bg.Background = ctrl.ItemColor;
		}

		#region Item color
		/// <summary>
		/// Gets the fill brush of the item based on its direction, value type and data type.
		/// </summary>
		public Brush ItemColor
		{
			get
			{
				// The checks run in priority order. BiDirectional wins over everything. Then
				// Constant, Macro and Parameter value types win over the data type. Only
				// ItemValueType.Item, or any unlisted value, falls through to the Type checks.
				if (BiDirectional)
					return Application.Current.FindResource("BiDirection_ItemFill") as Brush;

				switch (ValueType)
				{
					case ItemValueType.Constant:
						return Application.Current.FindResource("Const_ItemFill") as Brush;
					case ItemValueType.Macro:
						return Application.Current.FindResource("Macro_ItemFill") as Brush;
					case ItemValueType.Parameter:
						return Application.Current.FindResource("FunctoidFill") as Brush;
				}

				if (Type == null)
					return Application.Current.FindResource("Normal_ItemFill") as Brush;
				// Arrays are checked before structs, so an array of structs gets the array fill.
				if(Type.ArrayDims != null)
					return Application.Current.FindResource("Array_ItemFill") as Brush;
				// A struct is recognised either by a non-empty StructName or by BaseType STRUCT.
				if(!StringUtility.IsEmpty(Type.StructName) || Type.BaseType == BaseType.STRUCT)
					return Application.Current.FindResource("UDT_ItemFill") as Brush;
				else
					return Application.Current.FindResource("Normal_ItemFill") as Brush;
			}
		}

		/// <summary>
		/// Returns descriptive text of make up of data type
		/// </summary>
		public string TypeDescription
		{
			get
			{
				if (Type == null)
					return "";
				// The order matches ItemColor: array first, then a named struct as "UDT". A STRUCT
				// base type with an empty StructName reaches the switch and shows "</>".
				if (Type.ArrayDims != null)
					return "[ ]";
				if (!StringUtility.IsEmpty(Type.StructName))
					return "UDT";
				switch (Type.BaseType)
				{
					case BaseType.UINT8:
					case BaseType.UINT16:
					case BaseType.UINT32:
					case BaseType.UINT64:
					case BaseType.INT8:
					case BaseType.INT16:
					case BaseType.INT32:
					case BaseType.INT64:
					case BaseType.FLOAT32:
						return "123";
					case BaseType.DATETIME:
						return "0..1";
					case BaseType.BOOL:
						return "T/F";
					case BaseType.CHAR:
					case BaseType.STRING:
					case BaseType.HEX:
					case BaseType.BLOB:
						return "abc";
					case BaseType.FLOAT64:
						return "0.12";
					case BaseType.STRUCT:
						return "</>";
					case BaseType.BIT:
						return "0/1";
					// Unlisted base types show no tag.
					default:
						return "";
				}
			}
		}
		#endregion

		public Brush ItemBorderColor
		{
			get
			{
				// A new opaque dark grey brush is created on each call. Invalid items get the
				// shared red brush.
				if (IsValid)
					return new SolidColorBrush(Color.FromArgb(0xff, 0x45, 0x45, 0x45));
				else
					return Brushes.Red;
			}
		}

		public Brush TextColor
		{
			get
			{
				if (IsSelected)
					return Brushes.White;
				else
					return Brushes.Black;
			}
		}

		public bool ShowSelectionOverlay
		{
			get { return IsSelected; }
		}

		public string CalcToolTipValue
		{
			get
			{
				// With no type there is no tooltip, even when IsValid is false.
				if (Type == null)
					return null;

				if (IsValid)
				{
					// BLOB binary types append their element size. For example, an ElementSize of
					// 16 gives Type.ToString() followed by "[16]".
					if (Type is BinaryDataType && Type.BaseType == BaseType.BLOB)
						return Type.ToString() + "[" + (Type as BinaryDataType).ElementSize.ToString() + "]";
					else
						return Type.ToString();
				}
				else
					return ReasonInvalid;
			}
		}
	}

}
