using System;
using System.Collections.Generic;
using System.Net;

using SELLELIN.AppliancePluginLibrary.Plugin;

using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;


namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Handles the management of IAppliance objects to keep them organized and interact with them on the application level
    /// </summary>
    public interface IApplianceManager : IDisposable
    {
        #region Appliance Interactions

        /// <summary>
        /// Register a known host with the manager
        /// </summary>
        /// <param name="host">Host to register</param>
        /// <returns>IAppliance instance which represents the given host</returns>
        IAppliance CreateAppliance(IPAddress host);
        /// <summary>
        /// Returns false when the appliance could not be added, for example when an equal appliance
        /// is already registered, since IAppliance is IEquatable.
        /// </summary>
        bool AddAppliance(IAppliance app);
        void RemoveAppliance(IAppliance app);
        void DisconnectAppliances();
        /// <summary>
        /// Empties the list; DisconnectAppliances is the call that closes connections.
        /// </summary>
        void ClearApplianceList();
        IEnumerable<IAppliance> Appliances { get; }
        /// <summary>
        /// The appliance the application is working with now.
        /// </summary>
        IAppliance CurrentAppliance { get; set; }
        /// <summary>
        /// Delay applied before connecting to an appliance.
        /// </summary>
        TimeSpan ConnectDelay { get; set; }

        /// <summary>
        /// Whether periodic Heartbeat queries to the appliances are enabled.
        /// </summary>
        bool Heartbeat { get; set; }
        void StartHeartbeat();
        void StopHeartbeat();
        #endregion //Appliance Interactions
    }
}
