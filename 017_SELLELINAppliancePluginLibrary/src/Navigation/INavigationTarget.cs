using System;

namespace SELLELIN.AppliancePluginLibrary.Navigation
{
    /// <summary>
    /// This interface aggregates the presented navigation targets for any item on screen in the rxTx tool
    /// </summary>
    public interface INavigationTarget : ITitleBarData, IStatusBarData, IContentAreaData, IBreadcrumbData, IDisplayItem, IDisposable
    {

        /// <summary>
        /// Indicates if information display have unsaved changes that must be handled
        /// </summary>
        /// <returns></returns>
        bool RequestNavigateAway();

        /// <summary>
        /// Allow leaning information to persists or discard any changes before navigating
        /// </summary>
        void NavigateAway();

        /// <summary>
        /// Indicates if any unresolved insues with the information we are hosting would prevent us from leaving
        /// </summary>
        /// <returns></returns>
        bool RequestNavigateOut();

        /// <summary>
        /// Happens just before szNavigateAway() and control is passing elsewhere
        /// </summary>
        void NavigateOut();

        /// <summary>
        /// Indicates that we allow users to view what is on this window, it can fail if a plugin is not avaialble
        /// </summary>
        /// <returns></returns>
        bool CanNavigateIn();

        /// <summary>
        /// Call just before control passes into this window so it has a chance to do what it needs to prepare
        /// </summary>
        void NavigateIn();

        /// <summary>
        /// Indicates if we can explicitly navigate to this, like can you go to system administration, when you have some crossover permission?
        /// </summary>
        /// <returns></returns>
        bool CanNavigateTo();

        /// <summary>
        /// Last chance we can force this to activate, like we want to go straight there or it is the only this this
        /// collection, like toolbox/appliances
        /// </summary>
        void NavigateTo();

        /// <summary>
        /// Raised when the target's displayed data should be refreshed.
        /// </summary>
        event EventHandler Refresh;
    }

}
