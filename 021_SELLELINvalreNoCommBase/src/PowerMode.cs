/*
 * Power backup modes: NoBackup is 0, Battery 1, UPS 2.
 */
namespace SELLELIN.valreNo.CommBase
{
    public enum PowerMode
    {
        NoBackup = 0,
        Battery,
        UPS
    }
}
