/*
 * Applies data read from a card to a given payment asynchronously, with cancellation.
 */
using Interfaces;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface INfcCardPaymentService
{
    Task ApplyCardAsync(
        IClienveldeNix payment,
        CardData card,
        CancellationToken token = default);
}
