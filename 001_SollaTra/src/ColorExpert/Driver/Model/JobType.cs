/*
 * Numbers each kind of job, covering dispensing, calibrating, purges, maintenance, humidor,
 * debugging, driver parameters and dispense preparation, with values running 0 to 25 without gaps.
 */
namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 作业种类
    /// </summary>
    enum JobType
    {
        Dispense = 0,
        MDispense = 1,
        PerPutOut = 2,
        Calibrating = 3,
        Verifying = 4,
        AllPurge = 5,
        SmartPurge = 6,
        PartPurge = 7,
        SinglePurge = 8,
        BackFlow = 9,
        ExhaustAir = 10,
        InnerExhaustAir = 11,
        /// <summary>
        /// Starting and stopping are separate values, such as StartAgitate 12 and StopAgitate 13,
        /// rather than one value plus a flag.
        /// </summary>
        StartAgitate = 12,
        StopAgitate = 13,
        AddingColor = 14,
        CleanNozzle = 15,
        RushCleansing = 16,
        RepairValve = 17,
        OpenHumidor = 18,
        CloseHumidor = 19,
        SingleDebug = 20,
        ReadDriverParam = 21,
        WriteDriverParam = 22,
        StartExhaustWind = 23,
        StopExhaustWind = 24,
        DispensePrepare = 25,
    }
}
