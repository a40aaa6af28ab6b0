using System.Windows;
using System.Windows.Media.Effects;



namespace SELLELIN.AppliancePluginLibrary.Infrared.PixelShader
{
    /// <summary>
    /// A pixel shader effect that provides color inversion.
    /// </summary>
    public partial class InvertBitmapEffect : ShaderEffect
    {
        #region Constructors

        /// <summary>
        /// Create a new InvertEffect object.
        /// </summary>
        public InvertBitmapEffect()
        {
            // The shader is assigned before the input is refreshed, so the sampler is registered
            // against this shader.
            this.PixelShader = InvertBitmapEffect.pixelShader;
            this.UpdateShaderValue(InputProperty);
        }

        #endregion
    }
}
