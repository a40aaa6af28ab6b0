namespace SELLELIN.AppliancePluginLibrary.Navigation
{
    /// <summary>
    /// Indicates data that presents a level-of-details technique on the display of data
    /// that provides more information for larger display areas
    /// </summary>
    public interface IDisplayItem
    {
        /// <summary>
        /// Short label; Description gives the longer text for larger display areas.
        /// </summary>
        string Name { get; }
        string Description { get; }
        /// <summary>
        /// Check HasSmallIcon and HasLargeIcon before reading the icons; each icon is an object so
        /// it can be any WPF content or image source.
        /// </summary>
        bool HasIcon { get; }
        bool HasSmallIcon { get; }
        object SmallIcon { get; }
        bool HasLargeIcon { get; }
        object LargeIcon { get; }
    }
}
