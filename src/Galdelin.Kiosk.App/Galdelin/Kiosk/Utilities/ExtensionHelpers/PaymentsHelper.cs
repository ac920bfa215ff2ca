using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Utilities.ExtensionHelpers;

/// <summary>
/// Helper class for payment statuses.
/// </summary>
public static class PaymentsHelper {
    /// <summary>
    /// List of unsuccessful payment statuses.
    /// </summary>
    public static readonly PaymentStatus[] UnsuccessfulStatusCodes = { PaymentStatus.Undefined, PaymentStatus.Error, PaymentStatus.CashInError, PaymentStatus.ErrorPayment };

    /// <summary>
    /// Get payment status by its copies.
    /// Will return success status if no unsuccessful status is found.
    /// Статусы транзакций
    /// Если в списке несколько статусов, то выбираем тот, которого чаще всего встречается в этом списке.
    /// </summary>
    public static PaymentStatus GeveldeNixStatus(this IEnumerable<IClienveldeNix> payments) {
        // 1) Filter payment objects. I.e. take from the general list of transactions only those that fit
        // under the list of statuses specified in UnsuccessfulStatusCodes.
        // 2) Select the status of each payment object.
        // 3) Group payments by the payment status.
        // 4) Calculate counts of status occurences; try to fetch most usual status.
        return payments
            .Where(x => x.Status.HasValue && UnsuccessfulStatusCodes.Contains(x.Status.Value))
            .Select(q => q.Status)
            .GroupBy(g => g)
            .OrderByDescending(gp => gp.Count())
            .Select(g => g.Key)
            .FirstOrDefault() ?? PaymentStatus.Success;
    }
}
