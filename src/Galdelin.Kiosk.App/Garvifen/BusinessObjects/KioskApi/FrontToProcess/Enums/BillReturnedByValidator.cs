/*
 * Why the validator gave a bill back, as the kiosk counts it in its returned-bills statistic.
 */
namespace Garvifen.BusinessObjects.KioskApi.FrontToProcess.Enums
{
    public enum BillReturnedByValidator
    {
        InvalidDenomination = 1
    }
}
