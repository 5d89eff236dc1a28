/*
 * Byte-backed list of instrument vendors; None is an alias sharing NA's zero value.
 */
namespace Telrarel.Hive.DataAccess
{
    public enum InstrumentManufacturers : byte
    {
        NA,

        Generic,
        Agilent,
        Bruker,
        SCIEX,
        Shimadzu,
        ThermoFisher,
        Waters,
        Hioki,
        Oest,
        None = NA
    }
}
