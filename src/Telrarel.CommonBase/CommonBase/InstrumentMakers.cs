/*
 * Vendor list with the same order and values as IDAInstrumentMakers.
 */
namespace Telrarel.CommonBase
{
    public enum InstrumentMakers
    {
        NA = 0,
        Generic,
        Agilent,
        Bruker,
        Sciex,
        Shimadzu,
        Thermo,
        Waters
    }
}
