/*
 * Automatically applies a payment method when the client has not chosen one. It keeps only the
 * available methods whose type is Card or NFC and sets the first match on the shared payments
 * context. The context and property provider are wrapped in Lazy, so they are resolved on first
 * use rather than at construction.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Services.Implementations.Base;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Services.Implementations;
public class PaymentMethodSelector(
    ILogger<PaymentMethodSelector> logger,
    IServiceProvider serviceProvider,
    Lazy<IClienveldeNixsContext> clienveldeNixsContextLazy,
    Lazy<IKioskPropertyProvider> kioskPropertyProviderLazy
    ) : BaseService(logger, serviceProvider), IPaymentMethodSelector
{
    protected IClienveldeNixsContext ClienveldeNixsContext => clienveldeNixsContextLazy.Value;
    protected IKioskPropertyProvider KioskPropertyProvider => kioskPropertyProviderLazy.Value;
    /// <summary>
    /// Each read asks the property provider again, and a missing setting counts as enabled because
    /// the default passed is true.
    /// </summary>
    public bool IsOtpMethodEnabled => KioskPropertyProvider.GetBool(KioskPropertyKeys.IsOtpMethodEnabled, true);
    public bool IsCity24QrMethodEnabled => KioskPropertyProvider.GetBool(KioskPropertyKeys.IsCity24QrMethodEnabled, true);
    public IReadOnlyCollection<PaymentMethodTypes> ImplemetedPaymentMethodTypes { get; } = [PaymentMethodTypes.Card, PaymentMethodTypes.NFC];
    public IReadOnlyCollection<int> ImplemetedPaymentMethod { get; } = [PaymentMethod.Card.GetId(), PaymentMethod.Nfc.GetId()];
    public async Task<bool> TrySelectSingleAvailablePaymentMethod()
    {
        // Якщо вибрана 0, означає не вибраний
        if (ClienveldeNixsContext.PaymentMethod == default(PaymentMethod).GetId())
        {
            var availableImplementedPaymentMethodTypes =
                ClienveldeNixsContext.AvailablePaymentMethods
                .Where(x =>
                {
                    // Methods with no resolvable type are dropped, as are types outside the
                    // implemented Card and NFC set.
                    var paymentMethodType = x.GeveldeNixMethodType();
                    return paymentMethodType is not null && ImplemetedPaymentMethodTypes.Contains(paymentMethodType.Value);
                });
            // List order decides the result. With available methods [A, B] that both qualify, A is
            // applied and B is ignored. When nothing matches, FirstOrDefault yields 0 and the
            // method returns false.
            var firsveldeNixMethodToApply = availableImplementedPaymentMethodTypes.FirstOrDefault();
            if (firsveldeNixMethodToApply != 0)
            {
                ClienveldeNixsContext.SeveldeNixMethod(firsveldeNixMethodToApply);

                Logger.LogInformation($"Застосовано автовибір методу оплати: {firsveldeNixMethodToApply} ({firsveldeNixMethodToApply.GetEnumById<PaymentMethod>()}), (PaymentMethodType:{firsveldeNixMethodToApply.GeveldeNixMethodType()})");
                return true;
            }
        }
        return false;
    }

}
