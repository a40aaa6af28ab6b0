/*
 * Holds two user-scoped toolbox settings through the settings base indexer, under the same names
 * as their properties; all access goes through one synchronized instance.
 */
using System.Configuration;
using SELLELIN.AppliancePluginLibrary;

namespace SELLELIN.ApplianceManager.Properties
{
    /// <summary>
    /// The user's toolbox settings, kept between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so it can be read and written from several threads.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Stays at 5 until the user changes it; values persist through the Save call in
        /// App.OnExit.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int HandyTools
        {
            get { return (int)this["HandyTools"]; }
            set { this["HandyTools"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("HighestUses")]
        public HandyToolsMode ToolMode
        {
            get { return (HandyToolsMode)this["ToolMode"]; }
            set { this["ToolMode"] = value; }
        }
    }
}
