namespace SELLELIN.AppliancePluginLibrary.LayoutTranslators
{

    /// <summary>
    /// Vertical alignment of laid out content
    /// </summary>
    public enum AlignVertical
    {
        /// <summary>
        /// Places content relative to the host area down the vertical axis.
        /// </summary>
        Top,
        Center,
        Bottom
    }

}
