/*
 * Statistic kinds numbered 1, 2, 4 and then 5 to 12. The number 3 is unused, and these values are
 * not bit flags.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum ServiceStatisticTypes
{
    UnrecognizedBills = 1,
    ValidationError = 2,
    ObjectSize = 4,
    ServiceEnter = 5,
    BannerEnter = 6,
    BannerDisplay = 7,
    ReturnedBills = 8,
    NewServiceEnter = 9,
    ServiceSearch = 10,
    MultiServiceButton = 11,
    MultiServicePayment = 12
}
