/*
 * MS level byte codes with the same names and values as IDAMsLevels: levels 1 to 5, then 21, 22,
 * and 30 to 32.
 */
namespace Telrarel.CommonBase
{
    public enum MsLevels : byte
    {
        NA = 0,
        MS1 = 1,
        MS2 = 2,
        MS3 = 3,
        MS4 = 4,
        MS5 = 5,
        IonMonitoring = 21,
        ReactionMonitoring = IonMonitoring + 1,
        SWATH = 30,
        MSE = SWATH + 1,
        OtherMixed = SWATH + 2
    }
}
