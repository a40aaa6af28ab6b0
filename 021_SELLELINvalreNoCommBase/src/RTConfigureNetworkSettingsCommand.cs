using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Runtime-side network settings command: applies the settings to the host and persists them.
    /// </summary>
    public class RTConfigureNetworkSettingsCommand : ConfigureNetworkSettingsCommand
    {
        public RTConfigureNetworkSettingsCommand(NetworkSettings settings, string username, string password)
            : base(settings, username, password)
        { 
        }

        public RTConfigureNetworkSettingsCommand(IXmlElement elem)
            : base(elem)
        {
        }

        public override int WillRequireRestart(ConfigBase config)
        {
            return 2;
        }

        /// <summary>
        /// Performs the necessary changes needed to the network on the hosting environment.
        /// The function also changes the settings values in the runtime GlobalSettings class
        /// and saves them to disk.
        /// The command is then reported as complete and an immediate restart is requested.
        /// </summary>
        public override void ApplySettings(out Boolean cmdComplete, out Boolean restartNow)
        {
            Boolean restartMachine;
            int status;
            NetshUtil.ApplyNetworkSettings(Settings, out status, out restartMachine);

            // Stored and saved only after the apply call returns, so an exception there leaves
            // saved settings unchanged.
            GlobalSettings.Instance.NetworkSettings = Settings;
            GlobalSettings.Save();

            // Set once the save has returned, regardless of the status output.
            cmdComplete = true;
            restartNow = true;
        }
    }
}
