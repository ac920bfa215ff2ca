/*
 * The pay sum a verification set aside ("PaySumToSetAfterVerification") is put on the service once
 * the client is verified. It fits when it lies between the service's PayMin and the pay maximum a
 * verified client may reach; it then becomes the client's entered amount.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;

public static class ClienveldeNixPaySumExtensions
{
    public static bool CanSetUserMoneyInput(this IClienveldeNix service, decimal? paySum, out string? reason)
    {
        reason = paySum is null ? "no sum"
            : paySum < service.PayMin ? $"below PayMin {service.PayMin}"
            : paySum > service.VerificationPossiblePayMax ? $"above {service.VerificationPossiblePayMax}"
            : null;
        return reason == null;
    }

    public static void SetPaySum(this IClienveldeNix service, decimal? paySum) => service.UserMoneyInput = paySum;
}
