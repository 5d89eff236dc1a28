namespace Telrarel.ALROLIA.Common
{
    /// <summary>
    /// Byte codes for MS levels: MS1 to MS5 equal their level, IonMonitoring and ReactionMonitoring
    /// are 21 and 22, and SWATH, MSE and OtherMixed are 30 to 32.
    /// </summary>
    public enum IDAMsLevels : byte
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
