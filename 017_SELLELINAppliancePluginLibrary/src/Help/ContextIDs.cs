/*
 * Holds help-topic identifiers numbered 1 through 21, as ints that match the contextID parameter
 * of IHelp.ShowContextHelp.
 */
namespace SELLELIN.AppliancePluginLibrary.Help
{

    /// <summary>
    /// Context identifiers of the help topics for the common appliance displays.
    /// </summary>
    public static class ContextIDs
    {
        /// <summary>
        /// Values run consecutively from 1 with no gaps or duplicates. Being const, they are
        /// compiled into any caller, so renumbering one means rebuilding every assembly that uses
        /// it.
        /// </summary>
        public const int General_Administration = 1;
        public const int Network_Settings = 2;
        public const int Ethernet_Settings = 3;
        public const int Network_Diagnostics = 4;
        public const int System_Administration = 5;
        public const int Users_Security = 6;
        public const int Log_Settings = 7;
        public const int Licensing = 8;
        public const int Clock_Settings = 9;
        public const int Update = 10;
        public const int Support = 11;
        public const int Advanced_Ethernet_Settings = 12;
        public const int SMTP_Settings = 13;
        public const int SMTP_Profiles = 14;
        public const int FTP_Settings = 15;
        public const int FTP_Profiles = 16;
        public const int Scan_Subnet = 17;
        public const int Appliance_Status = 18;
        public const int System_Log = 19;
        public const int Audit_Log = 20;
        /// <summary>
        /// Log (21) is separate from System_Log (19) and Audit_Log (20); the next new topic would
        /// take 22.
        /// </summary>
        public const int Log = 21;
    }

}
