namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Kind of a BFDiagnosticEvent (written as its EventType attribute).
    /// </summary>
    public enum BFDiagnosticEventType
    {
        Output,
        DATA,
        COMPLETE,
        ABORT
    }
}
