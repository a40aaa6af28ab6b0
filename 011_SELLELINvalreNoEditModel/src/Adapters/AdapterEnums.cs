namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// Side of the appliance an adapter's endpoint talks to.
    /// </summary>
    public enum AdapterType
    {
        None = 0,
        Application,
        Automation,
        Database
    }

    /// <summary>
    /// State of an endpoint ("State"/"DesiredState"/"StartupState" attributes).
    /// </summary>
    public enum EndpointState
    {
        Stopped = 0,
        Running
    }

    /// <summary>
    /// JMS delivery mode ("_JMSDeliveryMode" attribute).
    /// </summary>
    public enum DeliveryMode
    {
        PERSISTENT = 0,
        NON_PERSISTENT
    }

    /// <summary>
    /// Type of a JMS application-specific property ("Type" attribute).
    /// </summary>
    public enum JMSPropType
    {
        STRING = 0,
        BOOL,
        BYTE,
        DOUBLE,
        FLOAT,
        INT,
        LONG,
        SHORT
    }

    /// <summary>
    /// Outcome of validating an endpoint's connection.
    /// </summary>
    public enum EndpointResult
    {
        Success = 0,
        Error,
        ConnectionTimeout,
        FatalError,
        NonFatalError
    }
}
