/*
 * Extension helpers for navigation: an ancestry test on navigation targets, and a Navigate
 * overload that takes a string path.
 */
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Navigation;

namespace SELLELIN.AppliancePluginLibrary
{
    public static class NavigationUtility
    {
        /// <summary>
        /// Walks other's Parent chain, comparing references. For example, if other's parent is
        /// curNav, this returns true. A null curNav or a null other returns false.
        /// </summary>
        public static bool Contains(this INavigationTarget curNav, INavigationTarget other)
        {
            if (curNav == null)
                return false;

            while (other != null)
            {
                if (curNav == other)
                    return true;

                other = other.Parent;
            }

            return false;
        }

        /// <summary>
        /// Wraps the string in a NavigationPath and uses the controller's own Navigate.
        /// </summary>
        public static bool Navigate(this INavigationController ctrl, string path)
        {
            return ctrl.Navigate(new NavigationPath(path));
        }
    }
}
