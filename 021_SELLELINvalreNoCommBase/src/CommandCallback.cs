/*
 * Callback type receiving the Command, its CommandResponse and a context object.
 */
namespace SELLELIN.valreNo.CommBase
{
    public delegate void CommandCallback(Command cmd,
                                         CommandResponse response,
                                         object contexObj);
}
