/*
 * Diagnostic event kinds: Output is 0, Exited 1, Aborted 2.
 */
namespace SELLELIN.valreNo.CommBase
{
    public enum RTDiagnosticEventType
    {
        Output = 0,
        Exited,
        Aborted
    }
}
