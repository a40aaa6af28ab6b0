/*
 * Declares navigation between targets with back and forward history. The Navigate overloads accept
 * a target, an appliance or a path, and each reports success as a bool, as do Back and Forward.
 * NavigatingAway, NavigationStarted and NavigationCompleted all carry NavigationEventArgs.
 */
using System;

namespace SELLELIN.AppliancePluginLibrary.Navigation
{
    using System.Collections;
    using System.Collections.Generic;
    using SELLELIN.AppliancePluginLibrary.Appliance;
    using SELLELIN.AppliancePluginLibrary.Plugin;

    public interface INavigationController
    {
        INavigationTarget Home { get; }
        bool IsNavigating { get; }
        bool Navigate(INavigationTarget target);
        bool Navigate(IAppliance appliance);
        bool Navigate(NavigationPath path);
        bool Back();
        bool Forward();
        INavigationTarget Current { get; }
        IEnumerable<INavigationTarget> BackHistory { get; }
        IEnumerable<INavigationTarget> ForwardHistory { get; }
        event EventHandler<NavigationEventArgs> NavigatingAway;
        event EventHandler<NavigationEventArgs> NavigationStarted;
        event EventHandler<NavigationEventArgs> NavigationCompleted;
    }
    /// <summary>
    /// Host side of navigation: it receives a target to show and returns no result.
    /// </summary>
    public interface INavigationHost
    {
        void NavigateTo(INavigationTarget target);
    }

}
