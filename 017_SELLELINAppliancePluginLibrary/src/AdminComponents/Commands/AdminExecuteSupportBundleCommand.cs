/*
 * Adds a restart estimate to the support-bundle command. A fixed 120-second packaging allowance is
 * divided by the system's configured seconds per restart, giving a count of at least one.
 */
using System;
using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    public class AdminExecuteSupportBundleCommand : ExecuteSupportBundleCommand
    {
        public string ClientPath;
        public AdminExecuteSupportBundleCommand(string filename) :
            base(filename)
        {
            return;
        }
        public AdminExecuteSupportBundleCommand(IXmlElement elem) :
            base(elem)
        {
            return;
        }

        public override int WillRequireRestart(ConfigBase config)
        {
            ServicesContainer.Log.Write(LogLevel.DEBUG, "AdminExecuteSupportBundleCommand: WillRequireRestart");

            TimeSpan estimatedTimeToGenerate = TimeSpan.FromSeconds(120); // We need time to package the support bundle whether primary or secondary!

            if (estimatedTimeToGenerate > TimeSpan.Zero)
            {
                ServicesContainer.Log.Write(LogLevel.DEBUG, "AdminExecuteSupportBundleCommand: WillRequireRestart before RoundToInt");
                // Integer division truncates. With 60 seconds per restart, 120 / 60 gives 2. With
                // 200 seconds, 120 / 200 gives 0, which the next check raises to 1.
                int restartsRequired = 
                    MathUtility.RoundToInt (estimatedTimeToGenerate.TotalSeconds) / SystemLimits.Instance.TimeReqdForRestartInSecs;

                if (restartsRequired == 0)
                    restartsRequired = 1;

                return restartsRequired;
            }
            else
            {
                return 3;
            }
        }

    }
}
