/*
 * Meter kinds for utility readings, with electricity split into day and night meters.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public enum CounterType
    {
        None = 0,

        ColdWaterCounter = 1,

        HotWaterCounter = 2,

        ElectricСounterDay = 3,

        ElectricСounterNight = 4,

        // Added for the names the callers use that stand for no existing member.
        Peak = 5,
        Shoulder = 6,
        Intercity = 7,

        // Other names the callers use for the members above.
        NotSet = None,
        Cold = ColdWaterCounter,
        ColdWater = ColdWaterCounter,
        Hot = HotWaterCounter,
        WarmWater = HotWaterCounter,
        DayCounter = ElectricСounterDay,
        NightCounter = ElectricСounterNight
    }
}
