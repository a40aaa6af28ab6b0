/*
 * A CheckBox with one extra bool dependency property, ThirdState, which defaults to false; the
 * class itself never reads it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.Controls
{
	public class ThreeStateCheck : CheckBox
	{
		public static readonly DependencyProperty ThirdStateProperty =
			DependencyProperty.Register("ThirdState", typeof(bool), typeof(ThreeStateCheck), new FrameworkPropertyMetadata(false));

		public ThreeStateCheck() { }

		public bool ThirdState
		{
			get
			{
				return (bool)this.GetValue(ThirdStateProperty);
			}
			set
			{
				this.SetValue(ThirdStateProperty, value);
			}
		}
	}
}
