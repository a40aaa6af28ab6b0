namespace SELLELIN.valreNo.EditModel.ManagerObjects
{
    /// <summary>
    /// Outcome of Appliance.Connect.
    /// </summary>
    public enum ConnectionResults
    {
        Success = 0,
        CONNECT_SUCCESS,
        CONNECT_FAILED,
        PING_FAILED,
        SOCKET_FAILED,
        DEV_LOAD_FAILED,
        LOGIN_FAILED,
        VERSION_MISMATCH,
        UnknownFailure
    }

    /// <summary>
    /// Whether an appliance image is connected.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        Connected
    }

    /// <summary>
    /// Where the configuration being edited lives.
    /// </summary>
    public enum ConfigType
    {
        Inactive = 0,
        Online,
        Offline
    }
}
