namespace SELLELIN.ApplianceManager.ApplianceNamespace
{
    /// <summary>
    /// What the appliance page shows for the appliance's state.
    /// </summary>
    public enum ApplianceViewState
    {
        Disconnected,
        Connected,
        Loading,
        Loaded,
        Reconnecting,
        Error
    }

    /// <summary>
    /// The way a failed load is offered to the user again.
    /// </summary>
    public enum ErrorModes
    {
        RetryLoad,
        Login,
        Relogin,
        Fatal
    }
}
