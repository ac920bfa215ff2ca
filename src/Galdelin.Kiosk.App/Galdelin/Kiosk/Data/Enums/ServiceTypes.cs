/*
 * Service kinds numbered 1 to 5, plus KioskApi at 11.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum ServiceTypes
{
    Events = 1,
    Payments = 2,
    Terminal = 3,
    Updates = 4,
    BNC = 5,
    KioskApi = 11
}
