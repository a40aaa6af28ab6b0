using System;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// Interface for object wishing to implement a host-present mechanism 
        /// ex: ping vs temporary tcp connection
    /// </summary>
    public interface IPingService
    {

        /// <summary>
        /// Retries for finding host
        /// </summary>
        int Retries { get; set; }

        /// <summary>
        /// Timeout waiting for host
        /// </summary>
        TimeSpan Timeout { get; set; }

        /// <summary>
        /// Method to determine if host is available
        /// </summary>
        /// <param name="addr">IP address of host</param>
        /// <returns>True if host is found, otherwise False</returns>
        bool Ping(string addr);

    }

}
