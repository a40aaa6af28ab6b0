/*
 * Appliance kinds numbered from 0; Unknown comes last, as 4.
 */
namespace SELLELIN.valreNo.CommBase
{
    public enum ApplianceType
    {
        cATM = 0,
        dATM,
        sATM,
        eATM,
        Unknown
    };
}
