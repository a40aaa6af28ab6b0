/*
 * Supplies the expand toggle for a tree row. Its constructor binds to the nearest TreeListViewItem
 * ancestor: the margin comes from that row's Level through a converter, IsChecked mirrors
 * IsExpanded in both directions, and visibility follows HideExpander.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SELLELIN.Controls
{
	public class TreeExpander : ToggleButton
	{
		static TreeExpander()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeExpander), new FrameworkPropertyMetadata(typeof(TreeExpander)));
		}

		public TreeExpander()
		{
			var rs = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(TreeListViewItem), 1);
			var bindIndent = new Binding("Level");
			bindIndent.RelativeSource = rs;
			bindIndent.Mode = BindingMode.OneWay;
			bindIndent.Converter = new LevelToIndentConverter();
			this.SetBinding(FrameworkElement.MarginProperty, bindIndent);

			var bindIsChecked = new Binding("IsExpanded");
			bindIsChecked.RelativeSource = rs;
			bindIsChecked.Mode = BindingMode.TwoWay;
			this.SetBinding(ToggleButton.IsCheckedProperty, bindIsChecked);

			this.Visibility = Visibility.Hidden;
			var bindHideExpander = new Binding("HideExpander");
			bindHideExpander.RelativeSource = rs;
			bindHideExpander.Mode = BindingMode.OneWay;
			bindHideExpander.Converter = new HideExpPropConverter();
			this.SetBinding(UIElement.VisibilityProperty, bindHideExpander);
		}
	}

	/// <summary>
	/// Maps true to Hidden and false to Visible; ConvertBack maps Hidden to true and anything else,
	/// including Collapsed, to false. Hidden keeps the layout space, so rows stay aligned.
	/// </summary>
	public class HideExpPropConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// The input must be a bool; a null or non-bool value throws here.
			if ((bool)value)
				return Visibility.Hidden;
			return Visibility.Visible;
		}

		public object ConvertBack(object value, System.Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			if ((Visibility)value == Visibility.Hidden)
				return true;
			return false;
		}
	}
}
