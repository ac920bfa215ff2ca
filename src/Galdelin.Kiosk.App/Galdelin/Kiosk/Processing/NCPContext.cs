/*
 * Holds the state of the current card payment; the context counts as active while PayMethod
 * differs from the id of the Undefined payment method.
 */
using Galdelin.Kiosk.Data.Enums;
using Interfaces.ClientService;

namespace Galdelin.Kiosk.Processing;

internal class NCPContext : INCPContext
{
    public int? NCPId { get; set; }

    public string? CardNumber { get; set; }

    public int PayMethod { get; set; }

    public string? ClientMessage { get; set; }

    public string? DataResult { get; set; }

    public bool IsContextActive => PayMethod != Kiosk.Data.Enums.PaymentMethod.Undefined.GetId();

    public void Clear()
    {
        NCPId = default;
        CardNumber = default;
        // Resetting to Undefined makes IsContextActive false.
        PayMethod = Kiosk.Data.Enums.PaymentMethod.Undefined.GetId();
        ClientMessage = default;
        DataResult = default;
    }
}
