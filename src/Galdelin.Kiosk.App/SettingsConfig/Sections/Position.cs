/*
 * Layout positions numbered 0 to 5, so Left is the default. This enum is unrelated to the flags
 * enum Position.
 */
namespace SettingsConfig.Sections;

public enum Position
{
    Left,
    Top,
    Right,
    Bottom,
    Center,

    // Added for the names the callers use that stand for no existing member.
    Undefined = 5
}
