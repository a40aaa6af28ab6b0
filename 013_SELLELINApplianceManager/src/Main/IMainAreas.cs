namespace SELLELIN.ApplianceManager.Main
{
    using SELLELIN.AppliancePluginLibrary.Navigation;

    /// <summary>
    /// The content area of the main window, shown from the current navigation target.
    /// </summary>
    public interface IContentArea
    {
        void Navigate(IContentAreaData data);
    }

    /// <summary>
    /// The title bar of the main window, shown from the current navigation target.
    /// </summary>
    public interface ITitleBar
    {
        void Navigate(ITitleBarData data);
    }

    /// <summary>
    /// The status bar of the main window, shown from the current navigation target.
    /// </summary>
    public interface IStatusBar
    {
        void Navigate(IStatusBarData data);
    }

    /// <summary>
    /// An area of the main window that follows the navigation target as a whole.
    /// </summary>
    public interface INavigationControl
    {
        void Navigate(INavigationTarget target);
    }
}
