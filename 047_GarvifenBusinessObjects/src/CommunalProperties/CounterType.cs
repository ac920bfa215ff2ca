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

        ElectricСounterNight = 4
    }
}
