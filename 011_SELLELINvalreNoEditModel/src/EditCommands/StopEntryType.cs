/*
 * Kinds of stop entry, numbered from zero: project, trigger, endpoint.
 */
namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public enum StopEntryType
    {
        Project = 0,
        Trigger,
        Endpoint
    }
}
