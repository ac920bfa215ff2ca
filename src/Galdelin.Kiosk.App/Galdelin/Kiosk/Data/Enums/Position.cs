/*
 * Flags for where a service appears in the menus, one bit each: Hidden 1, HiddenFromMain 2,
 * FirstOnMain 4, FirstInGroup 8 and LastInGroup 16. A combination such as HiddenFromMain |
 * FirstOnMain is 6.
 */
namespace Galdelin.Kiosk.Data.Enums;

/// <summary>
/// A second enum named Position lives in SettingsConfig.Sections, so a file that imports both
/// namespaces must qualify the name.
/// </summary>
[Flags]
public enum Position
{
    /// <summary>
    /// None is 0, so compare with == rather than with HasFlag.
    /// </summary>
    None = 0,
    /// <summary>
    /// Hidden. This will hide this service from UI
    /// Rarely used.
    /// </summary>
    Hidden = 0b01,

    #region Top menu placement
    /// <summary>
    /// Hidden from main. This service will be hidden only
    /// from top menu.
    /// It is recommended to use this flag along with any flag from "Placement" section.
    /// </summary>
    HiddenFromMain = 0b10,

    /// <summary>
    /// First on main. This service will placed first on top menu.
    /// Only works with in combination with "HiddenFromMain" flag.
    /// </summary>
    FirstOnMain = 0b100,

    /// <summary>
    /// First in group. This service will placed first in group on top menu
    /// Only works with in combination with "HiddenFromMain" flag.
    /// </summary>
    FirstInGroup = 0b1000,
    /// <summary>
    /// Last in group. This service will placed last in group on top menu
    /// Only works with in combination with "HiddenFromMain" flag.
    /// </summary>
    LastInGroup = 0b1_0000,
    #endregion

    // Added for the names the callers use that stand for no existing member.
    WebKiosk = 0b10_0000,
    ExCategory = 0b100_0000,
    NonExCategory = 0b1000_0000,
    ServiceEntryButton = 0b1_0000_0000,
    СтраницаОплаты = 0b100_0000_0000,
    Save = 0b1000_0000_0000,
    Print = 0b1_0000_0000_0000,
    ClosedService = 0b10_0000_0000_0000,
    FirstComunalService = 0b100_0000_0000_0000,
    FixedTop = 0b1000_0000_0000_0000,
    TopPage = 0b1_0000_0000_0000_0000,
    FirstTopPageService = 0b10_0000_0000_0000_0000,

    // Other names the callers use for the members above.
    Normal = None,
    Invisible = Hidden
}
