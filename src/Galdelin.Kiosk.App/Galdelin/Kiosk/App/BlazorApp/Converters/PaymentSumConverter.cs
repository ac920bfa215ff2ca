/*
 * The sum a payment pays, as the payment lists show it (two decimals, the kiosk's culture).
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.Format;

namespace Galdelin.Kiosk.App.BlazorApp.Converters;

public static class PaymentSumConverter
{
    public static string GetPaySumStr(IClienveldeNix? payment) =>
        (payment?.TotalPaySum ?? 0m).ToString("N2", ToStringHelper.Culture);
}
