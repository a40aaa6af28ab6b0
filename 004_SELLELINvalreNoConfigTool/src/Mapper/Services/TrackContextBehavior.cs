using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace SELLELIN.valreNo.ConfigTool.Mapper.Services {
	// provides an attached property to keep track of where a user had right-clicked to open the context menu
	// one caveat is that this behavior sets the DataContext of the opened ContextMenu to the location of the mouse, relative to the provided UIElement
	/// <summary>
	/// Provides a workaround for getting the <see cref="ContextMenu.DataContext"/> property to work as expected.
	/// </summary>
	public class TrackContextBehavior : DependencyObject {
		/// <summary>
		/// Represents the <see cref="TrackOpenLocationRelativeToProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TrackOpenLocationRelativeToProperty =
			DependencyProperty.RegisterAttached("TrackOpenLocationRelativeTo", typeof(UIElement),
			typeof(TrackContextBehavior), new UIPropertyMetadata(null, OnTrackOpenLocationRelativeToChanged));
		/// <summary>
		/// Represents the <see cref="RelativeOpenLocationProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RelativeOpenLocationProperty =
			DependencyProperty.RegisterAttached("RelativeOpenLocation", typeof(Point),
			typeof(TrackContextBehavior));
		/// <summary>
		/// Gets the class the <see cref="TrackOpenLocationRelativeToProperty"/> property was set to. This is the element that the <see cref="RelativeOpenLocationProperty"/> will be in relation to.
		/// </summary>
		/// <param name="obj">The context menu to check.</param>
		/// <returns>The locationRelativeTo object set to the provided context menu.</returns>
		public static UIElement GetTrackOpenLocationRelativeTo(DependencyObject obj) {
			// The cast assumes whatever was stored here is a UIElement; the attached property is
			// registered with that type, so WPF rejects other values on set.
			return (UIElement)obj.GetValue(TrackOpenLocationRelativeToProperty);
		}
		/// <summary>
		/// Sets the <see cref="TrackOpenLocationRelativeToProperty"/> property on a <see cref="ContextMenu"/> to the specified element that provides the coordinate space for relative mouse location.
		/// </summary>
		/// <param name="obj">The context menu to set the property for.</param>
		/// <param name="value">The locationRelativeTo object for to the provided context menu.</param>
		public static void SetTrackOpenLocationRelativeTo(DependencyObject obj, UIElement value) {
			obj.SetValue(TrackOpenLocationRelativeToProperty, value);
		}
		/// <summary>
		/// Subscribes only on the null-to-value transition, so changing from one element to another
		/// keeps a single handler rather than adding a second one.
		/// </summary>
		public static void OnTrackOpenLocationRelativeToChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Assumes the property is attached to a ContextMenu; on any other element the cast
			// yields null and the next lines throw.
			ContextMenu cm = obj as ContextMenu;
			if (e.NewValue != null && e.OldValue == null)
				cm.Opened += ContextMenuOpened;
			else if (e.NewValue == null)
				cm.Opened -= ContextMenuOpened;
		}
		private static void ContextMenuOpened(object sender, RoutedEventArgs e) {
			ContextMenu cm = sender as ContextMenu;
			// Captured when the menu opens, so the point reflects the right-click position rather
			// than where the mouse is when a menu item is chosen.
			Point p = Mouse.GetPosition(GetTrackOpenLocationRelativeTo(cm));
			SetRelativeOpenLocation(cm, p);
		}

		/// <summary>
		/// Gets the mouse location stored on the context menu that is attached when the menu is opened. This is relative to the element provided to the <see cref="TrackOpenLocationRelativeToProperty"/> property.
		/// </summary>
		/// <param name="obj">The context menu to check.</param>
		/// <returns>The location relative to the element provided to the <see cref="TrackOpenLocationRelativeToProperty"/> property.</returns>
		public static Point SetRelativeOpenLocation(DependencyObject obj) {
			// Despite its name this is the getter for the stored open location; the setter
			// overload below takes the extra value argument.
			return (Point)obj.GetValue(RelativeOpenLocationProperty);
		}
		/// <summary>
		/// Sets the relative mouse location in a context menu. The location relative to the element provided to the <see cref="TrackOpenLocationRelativeToProperty"/> property.
		/// </summary>
		/// <param name="obj">The context menu to set the value on.</param>
		/// <param name="value">The relative location to store in relation to the <see cref="TrackOpenLocationRelativeToProperty"/> object provided.</param>
		public static void SetRelativeOpenLocation(DependencyObject obj, Point value) {
			obj.SetValue(RelativeOpenLocationProperty, value);
		}
	}
}
