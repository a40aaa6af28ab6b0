namespace SELLELIN.AppliancePluginLibrary.LayoutTranslators
{

    /// <summary>
    /// Horizontal alignment of laid out content
    /// </summary>
    public enum AlignHorizontal
    {
        /// <summary>
        /// Places content relative to the host area across the horizontal axis.
        /// </summary>
        Left,
        Center,
        Right
    }

}
