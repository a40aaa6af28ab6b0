using System;
using System.Linq;

using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Plugin;

using SELLELIN.valreNo.CommBase.Commands.Files;

using SELLELIN.Tools;
using SELLELIN.Tools.ProgressNamespace;
using System.ComponentModel;
using System.Threading;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// Interface for a plugin manager to abstract the plugin fetching algorithms
    /// </summary>
    public interface IPluginManager
    {

        /// <summary>
        /// Fetch the local (not downloading from the appliance) plugin with the desired target module type and version
        /// </summary>
        /// <param name="moduleType">Type string of the target module type</param>
        /// <param name="version">Version of the appliance to have plugin of</param>
        /// <returns>Plugin matching the given type and version or null if no matching plugin was found</returns>
        IPlugin1 LocatePlugin(string moduleType, Version version);
        /// <summary>
        /// Raise an event to notify listeners that the plugins have been reloaded from the local plugin storage
        /// </summary>
        event EventHandler PluginsReloaded;

        /// <summary>
        /// Update the plugin of the given appliance to the matching version downloaded from the appliance
        /// </summary>
        /// <param name="appliance">Appliance being updated</param>
        /// <param name="verResp">Response containing the matching plugin version and location info</param>
        /// <param name="cancellation">Cancellation token for cancelling the operation</param>
        /// <param name="progress">Progress model for completion of the download</param>
        /// <returns>True/False indicating if the update was successful</returns>
        bool UpdatePlugin(IAppliance appliance, GetPluginInfoResponse verResp, CancellationToken cancellation, IProgress<SequentialFileProgress> progress);
        /// <summary>
        /// Event for responding to download progress notifications
        /// </summary>
        event ProgressChangedEventHandler PluginDownloadProgress;

        /// <summary>
        /// Return the path of the plugin's folder
        /// </summary>
        /// <param name="plugin">Plugin</param>
        /// <returns>Plugin folder path</returns>
        string GetPluginFolder(IPlugin1 plugin);

    }

}
