/*
 * Returns a new array of the two cancel codes, 12 then 11, on every read.
 */
namespace Galdelin.Kiosk.Data.Enums;

public static class StatusCodesGroups
{
    public static int[] CancelStatusCodes => [(int)StatusCodes.Canceled, (int)StatusCodes.CancelRequired];
}
