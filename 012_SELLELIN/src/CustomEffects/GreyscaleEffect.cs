using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SELLELIN.CustomEffects
{
	/// <summary>
	/// WPF custom shader effect for converting an input into greyscale.
	/// </summary>
	public class GreyscaleEffect : ShaderEffect
	{
		/// <summary>
		/// DependencyProperty for Input Brush.
		/// </summary>
		public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GreyscaleEffect), 0);

		/// <summary>
		/// Compiled pixel shader allows effect to be shared amoung instances.
		/// </summary>
		static PixelShader pixelShader;

		/// <summary>
		/// Static class constructor for initializing static members.
		/// </summary>
		static GreyscaleEffect()
		{
			// One shader instance is created for the type and shared by every effect instance.
			pixelShader = new PixelShader();
			// The bytecode must be compiled into this assembly as a resource at this path, or
			// loading the shader fails.
			pixelShader.UriSource = Global.MakePackUri("CustomEffects/GreyscaleEffect/Bytecode/Greyscale.ps");
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public GreyscaleEffect()
		{
			// The shared shader must be assigned before shader values are pushed, so the sampler
			// register has a target.
			PixelShader = pixelShader;

			// Update the shader constant register with the default values    
			// of this custom effect.  
			UpdateShaderValue(InputProperty);
		}

		/// <summary>
		/// Input brush of the effect.
		/// </summary>
		public Brush Input
		{
			get { return (Brush)GetValue(InputProperty); }
			set { SetValue(InputProperty, value); }
		}
	}
}
