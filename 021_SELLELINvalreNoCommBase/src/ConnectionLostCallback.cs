/*
 * Parameterless delegate type that returns nothing; callers supply any matching method.
 */
namespace SELLELIN.valreNo.CommBase
{
    public delegate void ConnectionLostCallback();
}
