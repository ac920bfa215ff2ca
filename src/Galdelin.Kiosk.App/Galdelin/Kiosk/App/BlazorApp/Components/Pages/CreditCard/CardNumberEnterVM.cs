/*
 * Validates a bank card number for the card-entry page and clears earlier client and card data
 * when a different card shows up. ValidateCardNumber strips the pattern character from the display
 * pattern and hands the number, that remainder, the complete mask and the configured card ranges
 * to CardNumberRestrictions. The check mode comes from the SkipCardBinsCheck setting and from
 * whether the service was picked as the default fallback. Typed numbers are compared with
 * LastCard, and card-reader numbers with the stored "card_reader_value"; either mismatch runs
 * ClearCardDataAsync.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MediatR;
using Interfaces;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CreditCard;

public class CardNumberEnterVM : CardReaderPage
{
    protected string? Pan { get; set; }
    /// <summary>
    /// Stays equal to Pan after SetPanAsync, so ClearByCard acts only once Pan is changed without
    /// going through SetPanAsync.
    /// </summary>
    protected string? LastCard;

    // Показувати повідомитель до очікування картки
    protected override bool ShowPreInfoMessageBox => true;
    protected override bool ShowNfcPopup => true;
    /// <summary>
    /// Once a Pan has been entered, the NFC popup is held back.
    /// </summary>
    protected override bool SuppressNfcPopup => !string.IsNullOrEmpty(Pan);

    /// <summary>
    /// true когда BIN карти НЕ селектований (IsDefaultFallback),
    /// Обмеження карток для типу послуги ігноруємо.
    /// </summary>
    protected bool IsUnknownBinOnDefaultService { get; private set; } = false;

    [Inject]
    public IClientServicesContext ClientServicesContext { get; set; } = default!;
    protected bool SkipCardBinsCheck => ClientServicesContext.DisplayContext.SkipCardBinsCheck;
    private const bool SkipAllRestrictionsWhenBinUnknown = true;

    protected override Task OnInitializedAsync()
    {
        // This is read once, at initialization. A null ClienveldeNix or ServiceData leaves the
        // flag false.
        IsUnknownBinOnDefaultService = ClienveldeNix?.ServiceData?.IsDefaultFallback ?? false;

        return base.OnInitializedAsync();
    }

    protected bool ValidateCardNumber(string? cardNumber)
    {
        // A null or empty number counts as allowed, so the check never fails before any digit is
        // entered.
        if (string.IsNullOrEmpty(cardNumber)) return true;

        // "Форматуємо" рядок з номером картки на основі маски з платежні системи
        var completeMask = InputParamData.CompleteMask;
        var displayPattern = InputParamData.DisplayPattern;
        var patternChar = MaskHelpers.GetPatternChar(displayPattern, '•');
        // The result keeps only the separators. With '•' as the pattern char, "••••-••••" gives
        // "-". A null DisplayPattern gives null.
        var emptyMask = InputParamData.DisplayPattern?.Replace(patternChar.ToString(), string.Empty);

        // Перевіряємо картку на обмеження доступу
        return CardNumberRestrictions.IsAllowed(
            cardNumber, emptyMask, completeMask, InputParamData.CardBins, GetRestrictionsCheckMode());
    }

    private CardRestrictionsCheckMode GetRestrictionsCheckMode()
    {
        // Either the display setting or a fallback service is enough to request the relaxed count
        // check.
        var checkCounts = SkipCardBinsCheck || IsUnknownBinOnDefaultService;
        var mode = CardNumberRestrictions.GetCheckMode(checkCounts, SkipAllRestrictionsWhenBinUnknown);

        // This logs whenever the mode is anything but Full.
        if (mode != CardRestrictionsCheckMode.Full)
            Logger.LogInformation(
                "BIN карти не заведений, налаштовані BIN-и не перевіряємо.");

        return mode;
    }

    protected async Task ClearCardDataAsync()
    {
        // Чистимо всю інформацію, котра могла призвести до потраплянню на цю сторінку
        ClienveldeNix!.IsClientConfirmed = false;
        ClienveldeNix.Remove("DoNotCloseKioskLock");
        ClienveldeNix.Remove(ValidationDataKey.ClientIdentificationVariables);
        ClienveldeNix.Remove(ValidationDataKey.CardReaderVariables);
        ClienveldeNixsContext.GlobalVariables.RemoveVariables(GlobalConstants.ClientIdentificationVariables);
        await Mediator!.Send(new CloseAllKioskLocks(), Token);

        await ClienveldeNixsContext.ResetPayId();

        Logger.LogInformation("CardData Cleaned.");
    }

    protected async Task SetPanAsync(string pan)
    {
        Pan = pan;
        LastCard = pan;
        // The re-render goes through InvokeOnUiAsync instead of calling StateHasChanged directly.
        await InvokeOnUiAsync(StateHasChanged);
    }

    protected async Task ClearByCard()
    {
        // Nothing is cleared for the first card, when LastCard is empty, or when the same number
        // is entered again.
        if (!string.IsNullOrEmpty(LastCard) && Pan != LastCard)
        {
            await ClearCardDataAsync();
        }
    }

    protected async Task ClearByCardreader(string? cardrederValue)
    {
        // Clearing happens only when a card-reader value is already stored and the new number
        // differs from it.
        if (ClienveldeNix!.TryGetVariable("card_reader_value", out string? lastCard) && cardrederValue != lastCard)
        {
            await ClearCardDataAsync();
        }
    }

    protected override async Task BeforeCardReaderOnCardInserted(CommandResult<CardData> e)
    {
        try
        {
            // The base handler runs first. Any exception from it or from clearing is logged and
            // not rethrown.
            await base.BeforeCardReaderOnCardInserted(e);
            if (!string.IsNullOrEmpty(e?.Value?.Number))
            {
                await ClearByCardreader(e.Value.Number);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
        }
    }
}
