namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// A config object that takes a Visitor through itself and its children.
    /// </summary>
    public interface IVisitable
    {
        void accept(Visitor visitor);
    }

    /// <summary>
    /// Kind of config object a reference is made from (ReferenceVisitor.CUsage.UsedInType).
    /// </summary>
    public enum ReferenceType
    {
        Project = 0,
        Trigger,
        Endpoint,
        Map,
        MessagePath
    }

    /// <summary>
    /// How a referenced item is used (ReferenceVisitor.CUsage.UsageType).
    /// </summary>
    public enum ReferenceUsage
    {
        Other = 0,
        ProjectStatusTag,
        TriggerConditionRef,
        TriggerConditionVar,
        TriggerAdvStatusTag,
        TriggerResetStatsTag,
        HandshakeStatusTag,
        EndpointStatusTag,
        EndpointAdvStatusTag,
        EndpointResetStatsTag,
        EndpointRequestTag,
        EndpointResponseTag,
        MapSourceSchema,
        MapDestSchema,
        MapFunctionSchema,
        LinkedTo,
        LinkedFrom,
        UnlinkedInputMapElement,
        UnlinkedOutputMapElement,
        UnlinkedParam,
        MessagePathEndpoint,
        MessagePathLink,
        MessagePathMap,
        MessagePathReturnMap,
        WHEREClause,
        ORDERBYClause
    }
}
