using System.Windows;
using System.Windows.Media.Effects;

namespace SELLELIN.CustomEffects
{
	/// <summary>
	/// Wipe transition with GradientStopsCount soft edges. Like GreyscaleEffect it needs compiled
	/// pixel shader bytecode, which no file of the code holds, so it sets no shader (see README).
	/// </summary>
	public class WipeEffect : ShaderEffect
	{
		public static readonly DependencyProperty GradientStopsCountProperty =
			DependencyProperty.Register("GradientStopsCount", typeof(int), typeof(WipeEffect), new UIPropertyMetadata(1));

		public int GradientStopsCount
		{
			get { return (int)GetValue(GradientStopsCountProperty); }
			set { SetValue(GradientStopsCountProperty, value); }
		}
	}
}
