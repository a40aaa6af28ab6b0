/*
 * Callback type receiving a CommandResponse and the caller's context object.
 */
namespace SELLELIN.valreNo.CommBase
{
    public delegate void CommCallback(CommandResponse resp, object contextObj);
}
