/*
 * Puts a card read by the NFC reader on a payment. A wallet token (the reader says so, or its BIN
 * is one of the known virtual token BINs) is resolved into the real card number first; a token
 * whose BIN is not known is logged as an event (at most once a day per BIN) when the kiosk property
 * SendUnknownVirtualTokenBinEvents is on. The payment then gets the card inputs that
 * NfcCardUserInputs builds, with the expiry date and token requestor as the kiosk properties ask.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Services.Helpers;
using Interfaces;
using MediatR;

namespace Galdelin.Kiosk.Services.Implementations;

public class NfcCardPaymentService(
    ICardTokenService cardTokenService,
    IKioskPropertyProvider kioskPropertyProvider,
    IMediator mediator) : INfcCardPaymentService
{
    /// <summary>
    /// One for the process, so an unknown BIN is reported once a day whichever screen read it.
    /// </summary>
    private static readonly VirtualTokenBinsHelper UnknownBinReports = new();

    public async Task ApplyCardAsync(IClienveldeNix payment, CardData card, CancellationToken token = default)
    {
        string realCardNumber = card.Number;
        IList<string> bins = await cardTokenService.GetTokenBinsListAsync(token);
        bool knownBin = VirtualTokenBinsHelper.IsKnownBin(card.Number, bins);

        if (card.IsToken && !knownBin
            && await kioskPropertyProvider.GetBoolAsync(KioskPropertyKeys.SendUnknownVirtualTokenBinEvents, false, token)
            && VirtualTokenBinsHelper.GetBin(card.Number) is string bin
            && UnknownBinReports.TryRegisterReport(bin, DateTime.Now))
        {
            await mediator.Send(new AddEventLog(EventSource.NFC, EventCode.UnknownVirtualTokenBin, bin), token);
        }

        if (card.IsToken || knownBin)
        {
            var tokenData = await cardTokenService.GetCardNumberFromToken(card, token);
            if (!string.IsNullOrEmpty(tokenData?.CardNumber))
            {
                realCardNumber = tokenData.CardNumber;
            }
        }

        var inputs = NfcCardUserInputs.Build(card, realCardNumber,
            await kioskPropertyProvider.GetBoolAsync(KioskPropertyKeys.SendCardExpirationDateViaNfcReader, false, token),
            await kioskPropertyProvider.GetBoolAsync(KioskPropertyKeys.SendTokenRequestor, false, token));
        foreach (var input in inputs)
        {
            payment.Variables.Update(input.Key, input.Value);
        }
    }
}
