namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// State of a project on the appliance ("State" attribute of ProjectStatus/SetProjectState).
    /// </summary>
    public enum ProjectState
    {
        Stopped = 0,
        Started,
        Running,
        Edit,
        Disabled
    }

    /// <summary>
    /// State of a trigger ("State"/"StartupState" attributes).
    /// </summary>
    public enum TriggerState
    {
        Stopped = 0,
        Running,
        Faulted
    }

    /// <summary>
    /// The appliance's logs (LogSettings, LogMessage and EditLogSettings commands).
    /// </summary>
    public enum LogType
    {
        SYSTEM = 0,
        AUDIT,
        TX_TRIGGER,
        TX_ENDPOINT
    }

    /// <summary>
    /// Power backup mode of the appliance (Get/SetPowerMode).
    /// </summary>
    public enum PowerMode
    {
        NoBackup = 0,
        Battery,
        UPS
    }

    /// <summary>
    /// Kind of a message path ("Type" attribute of a MessagePath).
    /// </summary>
    public enum MessagePathType
    {
        UniDirectional = 0,
        BiDirectional,
        FunctionCall,
        GetData,
        SQLDatabase,
        SQLInsert,
        SQLSelect,
        SQLUpdate
    }

    /// <summary>
    /// How a PLC trigger fires ("TriggerType" attribute).
    /// </summary>
    public enum TriggerType
    {
        Periodic = 0,
        Scheduled,
        Event,
        Scan_Optimized
    }

    /// <summary>
    /// Comparison of a PLC trigger's condition; the E* forms compare against another tag (a variable).
    /// </summary>
    public enum TriggerCondition
    {
        EQ = 0,
        NEQ,
        LT,
        LTE,
        GT,
        GTE,
        BAND,
        CHANGE,
        NEVER,
        EEQ,
        ENEQ,
        ELT,
        ELTE,
        EGT,
        EGTE,
        EBAND
    }

    /// <summary>
    /// What the value of a map element is.
    /// </summary>
    public enum ItemValueType
    {
        SchemaEntry = 0,
        Constant,
        Macro,
        Item,
        Member,
        Parameter
    }

    /// <summary>
    /// Format of an ASCII schema ("Type"/"FormatType" attribute).
    /// </summary>
    public enum AsciiSchemaType
    {
        Delimited = 0,
        FixedLength,
        Template
    }

    /// <summary>
    /// Handshake mode of a trigger ("HandshakeMode" attribute).
    /// </summary>
    public enum EHandshakeMode
    {
        disabled = 0,
        ReceivedFromSrc
    }

    /// <summary>
    /// What happened to a user functoid (UserFunctoidArgs).
    /// </summary>
    public enum UserFunctoidEventType
    {
        Created = 0,
        Edited,
        Deleted
    }

    /// <summary>
    /// ModuleInfo.moduleType codes of Modbus modules (same codes as Config.EnumHWType MBM/NODE).
    /// </summary>
    public enum ModuleType
    {
        MODBUS_BRIDGE = 170,
        MODBUS_DEVICE = 171
    }

    /// <summary>
    /// Kind of appliance (GetDeviceID); the order sets the numeric values, with Unknown last.
    /// </summary>
    public enum ApplianceType
    {
        cATM = 0,
        dATM,
        sATM,
        eATM,
        Unknown
    };
}
