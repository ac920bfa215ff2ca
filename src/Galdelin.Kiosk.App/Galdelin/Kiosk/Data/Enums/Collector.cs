/*
 * Collector kinds numbered 1 to 5, with no member at 0.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum Collector
{
    Technician = 1,
    Encashmentor = 2,
    Norvilia = 3,
    Pumb = 4,

    // Added for the names the callers use that stand for no existing member.
    Thales = 5
}
