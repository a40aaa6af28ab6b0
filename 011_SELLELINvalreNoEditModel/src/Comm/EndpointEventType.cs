namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Kind of a BFEndpointStatusEvent (written as its EventType attribute).
    /// </summary>
    public enum EndpointEventType
    {
        StateChanged,
        Status,
        Sfq,
        SFQThreshold,
        Failover,
        MessageDropped,
        CLEAR,
        CLEARSFQ,
        BFEndpointStatus,
        EventTypeSFQCurrentIndex,
        EventTypeSFPercentFull,
        EventTypeNumDropped,
        EventTypeNumExpired
    }
}
