/*
 * Two encashment check types: Default at 0, which a field of this enum starts with, and another at
 * 1. The enum lives in SettingsConfig.Sections, not the namespace the other sections use, so code
 * must import that namespace to use it.
 */
namespace SettingsConfig.Sections
{
    public enum EncashmentCheckType
    {
        Default = 0,
        NorviliaBank = 1
    }
}
