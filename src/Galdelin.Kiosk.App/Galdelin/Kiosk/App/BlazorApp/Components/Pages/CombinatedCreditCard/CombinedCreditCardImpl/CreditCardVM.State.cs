/*
 * Holds the page's state, covering the two tabs, the completeness flags the inputs report, and the
 * regex patterns passed to them. Initialize clears the state and may prefill the account number
 * from stored handler state. Switching tabs goes through SelectTabAsync and ApplyMode, which clear
 * the data of the other mode and send a TransferHandlerChangingEvent. After the first render, the
 * IBAN field gets focus when IBAN mode is active.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.GroupedInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Iban;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Domain;
using Galdelin.Kiosk.App.BlazorApp.Services;
using Galdelin.Kiosk.App.BlazorApp.State;
using Galdelin.Kiosk.App.BlazorApp.State.Extensions;
using MediatR;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard.CombinedCreditCardImpl;

public partial class CreditCardVM
{
    protected CreditCardInput? CreditCardInput { get; set; }
    protected IbanInput? IbanInput { get; set; }
    protected PhoneInput? PhoneInput { get; set; }

    //Card pan and expiration date
    protected bool InputComplete { get; set; }

    // IBAN mode state
    protected bool IsIbanMode { get; set; }
    protected bool IsIbanComplete { get; set; }
    protected bool IsPhoneComplete { get; set; }

    /// <summary>
    /// Each group allows zero to four characters, so a partly typed number still matches. The
    /// optional tail after the \x1f separator holds the y and z parts split by '/'.
    /// </summary>
    protected const string CardDisplayPattern = @"(?'a'[ \d]{0,4})(?:(?'b'[ \d]{0,4})(?:(?'c'[ \d]{0,4})(?:(?'d'[ \d]{0,4}))?)?)?(?:\x1f(?'y'[ \d]{0,2})(?:\/(?'z'[ \d]{0,2}))?)?";
    protected const string CardCompleteMask = @"(?'a'[\d]{4})(?'b'[\d]{4})(?'c'[\d]{4})(?'d'[\d]{4})(?:\x1f(?'y'0[1-9]|1[012])\/(?'z'0[1-9]|1[012]))";
    protected const string CardProcessMask = @"(?'a'[\d]{4})(?'b'[\d]{4})(?'c'[\d]{4})(?'d'[\d]{4})(?:\x1f(?'y'0[1-9]|1[012])\/(?'z'0[1-9]|1[012]))";
    /// <summary>
    /// The groups are two letters, two digits, six four-digit groups and a last group of up to
    /// three digits. Every length is optional, so partial input can still be displayed.
    /// </summary>
    protected const string IbanDisplayPattern = @"(?'a'[A-Z]{0,2})(?'r'[0-9]{0,2})(?'b'[0-9]{0,4})(?'c'[0-9]{0,4})(?'d'[0-9]{0,4})(?'e'[0-9]{0,4})(?'f'[0-9]{0,4})(?'g'[0-9]{0,4})(?'h'[0-9]{0,3})";
    protected const string IbanFullMask = @"(?'a'[A-Z]{2})(?'r'[0-9]{2})(?'b'[0-9]{4})(?'c'[0-9]{4})(?'d'[0-9]{4})(?'e'[0-9]{4})(?'f'[0-9]{4})(?'g'[0-9]{4})(?'h'[0-9]{3})";
    /// <summary>
    /// Requires the UA prefix and two digits, followed by one of two digit groupings.
    /// </summary>
    protected const string IbanCompleteMask = @"(?'n'UA)(?'2'[0-9]{2})((?'304'[0-9]{3})(?'kv'[0-9]{1})(?'account'[0-9]{19})|((?'subgroup'[0-9]{2})(?'mfo'[0-9]{6})(?'account'[0-9]{9})))";
    protected const string IbanProcessMask = @"(?'n'UA)[0-9]{27}";

    protected static readonly IEnumerable<string> PhoneCodes =
    [
        "050", "067", "068", "096", "097", "098", "039", "066", "095", "099",
        "091", "092", "093", "094", "031", "032", "038", "063", "073", "089"
    ];

    protected const string PhoneDisplayPattern = "({[+]380[0-9]{0,2}})([-]{[0-9]{0,3}})([-]{[0-9]{0,2}})([-]{[0-9]{0,2}})";

    /// <summary>
    /// IsIbanMode is not reset here. Input references are cleared and then rebound when the page
    /// renders.
    /// </summary>
    protected override void Initialize()
    {
        ResetServicePostingState();
        IsAgreed = false;
        HasPhoneTransfer = IsAdvertisingEnable(AdvertisingEnabledSettingsKeys.CreditcardPhoneTransfer);

        IbanInput = null;
        PhoneInput = null;

        LoadCurrentState();
    }

    private void LoadCurrentState()
    {
        InputComplete = false;
        Pan = null;
        E2 = null;
        AccNumber = null;

        // A missing event fails the property pattern below, so AccNumber then stays null.
        var acca = HandlersStorageState.Instance.Get<Galdelin.Kiosk.Data.Model.Input.AccaInitializedEvent>();

        // Prefills only a non-empty IBAN-type account and only when no card is set.
        if (acca is { CardSet: false, CurrentAccount.Type: "IBAN", CurrentAccount.Number.Length: > 0 })
            AccNumber = acca.CurrentAccount.Number;
    }

    private Task _handlerChangeTask = Task.CompletedTask;

    private void ApplyMode(bool isIban)
    {
        IsIbanMode = isIban;

        // Entering IBAN mode clears both the card data and the card input field. Entering card
        // mode clears the IBAN and phone state. Both branches send the same event.
        if (isIban)
        {
            Pan = null;
            E2 = null;
            AccNumber = null;
            IsIbanComplete = false;
            IsPhoneComplete = false;
            ResetInput(CreditCardInput);
            _handlerChangeTask = Mediator.Send(new TransferHandlerChangingEvent(isRestoring: false));
        }
        else
        {
            InputComplete = false;
            AccNumber = null;
            IbanInput = null;
            PhoneInput = null;
            _handlerChangeTask = Mediator.Send(new TransferHandlerChangingEvent(isRestoring: false));
        }
    }

    protected async Task SelectTabAsync(bool isIban)
    {
        // Clicking the tab that is already active returns early, so the entered data is not wiped.
        if (IsIbanMode == isIban)
            return;

        ApplyMode(isIban);
        await _handlerChangeTask;
        StateHasChanged();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);

        // Focus is set only once, on the first render. Later tab switches do not move focus here.
        if (!firstRender)
            return;

        var focusTarget = IsIbanMode ? IbanInput : null;
        if (focusTarget is not null)
            InputMediator.SetActiveInput(focusTarget);
    }
}
