using System;
using System.Collections.Generic;
using System.Windows.Controls;

using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Licensing;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Help;

using SELLELIN.Tools;

using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.Plugin
{
    /// <summary>
    /// Handles the on-the-appliance functionality and provides information and mechanisms specific to a device.
    /// </summary>
    public interface IPlugin1
    {
        /// <summary>
        /// Identity of appliance near-type supported by this module
        /// </summary>
        string SupportedModule { get; }

        /// <summary>
        /// Get or set the version of the plugin in use
        /// </summary>
        Version Version { get; set; }

        /// <summary>
        /// Get or set the Appliance the plugin is currently attached to
        /// </summary>
        IAppliance Appliance { get; set; }

        /// <summary>
        /// Help provider for the device's displays.
        /// </summary>
        IHelp Help { get; }

        /// <summary>
        /// Load and Unload attach and release the plugin; IsLoaded and the Loaded and Unloaded
        /// events report the change.
        /// </summary>
        void Load();

        void Unload();

        bool IsLoaded { get; }
        event EventHandler Loaded;
        event EventHandler Unloaded;

        /// <summary>
        /// Tool categories the plugin adds to the toolbox.
        /// </summary>
        IEnumerable<IToolCategory> Tools { get; }
        IEnumerable<Control> ApplianceWidgets { get; }

        /// <summary>
        /// How the client offers configuration; HasConfigComponents says whether ConfigComponents
        /// has any entries.
        /// </summary>
        ConfigurationMode ConfigMode { get; }
        bool HasConfigComponents { get; }
        IEnumerable<IComponent> ConfigComponents { get; }
        IEnumerable<IComponent> AdminComponents { get; }
        bool HasStatusComponents { get; }
        IEnumerable<IComponent> StatusComponents { get; }
        /// <summary>
        /// Write-only; sets the navigation node under which the plugin's children are placed.
        /// </summary>
        INavigationTarget NavigationParent { set; }
        bool HasChildren { get; }
        IEnumerable<INavigationTarget> Children { get; }

        /// <summary>
        /// Builds the configuration object from the appliance's configuration XML.
        /// </summary>
        ConfigBase LoadConfig(IXmlElement configXml);

        /// <summary>
        /// Creates the factories that parse commands and produce help for valid commands.
        /// </summary>
        SELLELIN.valreNo.CommBase.CommandFactorySet CreateCommandFactorySet();

        /// <summary>
        /// Get the external folder which the appliance used to store its documents.
        /// </summary>
        string DocumentFolder { get; }

        /// <summary>
        /// Obtain the collection of agreements to be used by license presentation
        /// </summary>
        /// <param name="options">Options enabled to add agreements based on possible feature enables</param>
        IEnumerable<LegalAgreement> GetLegalAgreements(IEnumerable<string> options);

    }//interface

}//namespace
