/*
 * Instrument vendor values; NA is zero and the rest count upward from one in declared order.
 */
namespace Telrarel.ALROLIA.Common
{
    public enum IDAInstrumentMakers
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
