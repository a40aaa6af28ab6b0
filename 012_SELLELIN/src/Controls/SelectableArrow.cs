/*
 * Adds a bindable IsSelected flag to Arrow and raises SelectedChanged with the new value whenever
 * that value changes, whether it is set in code, by binding or by style.
 */
using System.Windows;
using SELLELIN.Tools;

namespace SELLELIN.Controls
{
	public class SelectableArrow : Arrow, ISelectable
	{
		public static DependencyProperty IsSelectedProperty =
			DependencyProperty.Register("IsSelected", typeof(bool), typeof(SelectableArrow), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(SelectableArrow.OnIsSelectedChanged)));

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		/// <summary>
		/// The dependency property system calls this only when the effective value actually
		/// changes, so setting the same value twice raises no event.
		/// </summary>
		private static void OnIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var sa = obj as SelectableArrow;
			if (sa != null)
			{
				if (sa.SelectedChanged != null)
				{
					sa.SelectedChanged(sa, new SelectedChangedEventArgs((bool)args.NewValue));
				}
			}
		}

		public event System.EventHandler<SelectedChangedEventArgs> SelectedChanged;
	}
}
