using MvvmPearls;
using MvvmPearls.Threading;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Exceptions;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Plugin
{
    /// <summary>
    /// Base class for level 1 plugins: web-only configuration and no components or navigation
    /// children.
    /// </summary>
    public abstract class PluginLevel1 : BasePlugin
    {
        public override ConfigurationMode ConfigMode
        {
            get
            {
                return ConfigurationMode.WebOnly;
            }
        }

        /// <summary>
        /// Configuration component(s) that are to be displayed to a level 1 user.
        /// No configuration components are available to a level 1 user. Any
        /// consumption of this member will always return an empty set
        /// </summary>
        public override IEnumerable<IComponent> ConfigComponents
        {
            get { return Enumerable.Empty<IComponent>(); }
        }

        /// <summary>
        /// Administration component(s) that are to be displayed to a level 1 user.
        /// No administration components are available to level 1 users. Any consumption
        /// of this member will always return an empty set.
        /// </summary>
        public override IEnumerable<IComponent> AdminComponents
        {
            get { return Enumerable.Empty<IComponent>(); }
        }

        /// <summary>
        /// Status component(s) that are to be displayed to a level 1 user.
        /// Status component will be presented in the status component area
        /// of the appliance's user interface. Status environment is much smaller
        /// that administration and configuration screens and should be used
        /// to display information that is not very verbose.
        /// </summary>
        public override IEnumerable<IComponent> StatusComponents
        {
            get { return Enumerable.Empty<IComponent>(); }
        }

        /// <summary>
        /// Navigation target(s) that are to be displayed on the status
        /// area of the appliance's user interface.
        /// </summary>
        public override IEnumerable<INavigationTarget> Children
        {
            get { return Enumerable.Empty<INavigationTarget>(); }
        }

        /// <summary>
        /// Protected, so only derived plugin classes can create an instance.
        /// </summary>
        protected PluginLevel1()
        {
        }        
    }
}
