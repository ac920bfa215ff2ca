/*
 * Lets a kiosk customer enter a phone number to confirm a payment and then starts a validation
 * request whose result decides the next verification page. On load, InitItsYourNumber looks in
 * fin_tel_number or tel_number for a number to offer in a "Is this your number?" prompt. OnYes
 * puts that number into PhoneInput and sends it, and OnNo only hides the prompt. SendNumber either
 * shows the method-choice popup or begins validation, and ValidationCompleteInternal then picks
 * the follow-up page from flags stored on ClienveldeNix. OnBack clears or restores the stored
 * number, and the agreement panel writes agree_with_call.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base.Consts;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;
using Task = System.Threading.Tasks.Task;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.PhoneEnter;

[Layout(typeof(ServicePageLayout))]
[Route("/PhoneNumberVerification/PhoneEnter")]
public partial class PhoneEnterPage : ClientIdentificationEnterPage
{
    /// <summary>
    /// Set at load when fin_tel_number already held a value, and cleared once a number is
    /// submitted, so that going back afterwards does not put the earlier number back.
    /// </summary>
    private volatile bool _needToSaveFinTelNumberDuringBackCommand;
    /// <summary>
    /// Number offered in the confirmation prompt, taken from fin_tel_number or, failing that, from
    /// tel_number.
    /// </summary>
    private string _finTelNumber;
    
    /// <summary>
    /// Static, so the property is read once and the resulting list is shared by every instance of
    /// the page for as long as the process runs.
    /// </summary>
    private static IEnumerable<string> _phoneNumberVeificationCodes;

    [Inject]
    public IInputMediator InputMediator { get; set; }

    [Parameter]
    public bool InputComplete { get; set; }

    public bool BackButtonDisabled { get; set; }
    
    protected PhoneInput PhoneInput { get; set; }

    protected override bool IsNextButtonDisabled => !InputComplete;

    protected string TelNumber { get; set; }

    public string PhoneNumberVeificationMask =>
        KioskPropertyProvider.GetString(KioskPropertyKeys.PhoneNumberVeificationMask, "+38 (000) 000 00 00");

    public bool TrySendTelegramCode => KioskPropertyProvider.Get(KioskPropertyKeys.TrySendTelegramCode, true,
            value => value != "0");

    /// <summary>
    /// The Telegram request is used only while the property allows it and no global variable named
    /// try_send_telegram_code exists yet. Otherwise confirm_ft_call is used.
    /// </summary>
    protected string ValidationRequestType => NeedTrySendTelegramCode ? "try_send_telegram_code" : "confirm_ft_call";

    protected bool NeedTrySendTelegramCode => TrySendTelegramCode && !GlobalVariables.HasVariableName("try_send_telegram_code");

    public IEnumerable<string> PhoneNumberVeificationCodes
    {
        get
        {
            if (_phoneNumberVeificationCodes != null)
            {
                return _phoneNumberVeificationCodes;
            }

            _phoneNumberVeificationCodes =
                KioskPropertyProvider.GetString(KioskPropertyKeys.PhoneNumberVeificationCodes, "")
                    .GetList(new[] { '|' });
            return _phoneNumberVeificationCodes;
        }
    }

    protected override Task OnInitializedAsync()
    {
        // Back is disabled only when the payment variable equals exactly "1". A null ClienveldeNix
        // leaves Back enabled.
        BackButtonDisabled = ClienveldeNix?.HasVariable("IdentificationOfClientWithAnExceededLimit", "1") == true;
        return base.OnInitializedAsync();
    }

    protected override async Task OnLoadedAsync()
    {
        await InitializeComponent();
        await base.OnLoadedAsync();
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
    }

    protected override async Task<bool> ValidationCompleteInternal(ValidationEventArgs args)
    {
        // Checked first so the flags below cannot override it. A confirmed client validated by
        // ValidateAccount goes back to the last page outside this area, and the verification areas
        // are dropped from history.
        if (ClienveldeNix.GetValueFor<string>("client_confirmed") == "1" &&
            args?.ValidationParameters?.RequestType == "ValidateAccount")
        {
            await PaymentMethodNavigationRouter.LoadNextPageAsync(Router.GetLastPageHistoryWithSkipAreas(PageArea));
            Router.RemovePageHistoryAreas(Areas.VerificationsAreas);
            return true;
        }

        if (ClienveldeNix.GetValueFor<string>("use_sms_for_payment_confirm") == "1")
        {
            UIManager.LoadFinTelNumberSmsConfirmAfterCallPage(true);
            return true;
        }

        // Same page as the SMS flag above, chosen by request type instead of by a payment flag.
        if (args?.ValidationParameters?.RequestType == "generate_otp_code_ft")
        {
            UIManager.LoadFinTelNumberSmsConfirmAfterCallPage(true);
            return true;
        }

        if (ClienveldeNix.GetValueFor<string>("use_ivr_code_enter") == "1")
        {
            UIManager.LoadUseIvrCodeEnterPage(true);
            return true;
        }

        if (ClienveldeNix.GetValueFor<string>("use_сall_yourself_method") == "1")
        {
            UIManager.LoadCallYourselfEnterCodePage(true);
            return true;
        }

        // Fallback when no earlier branch matches.
        UIManager.LoadEnterLastDigitsOfCallingNumberPage(true);
        return true;
    }
    
    private async Task OnNext()
    {
        await SendNumber();
    }
    
    private async Task OnBack()
    {
        // A partly typed number is not kept when going back. If a number existed at load and
        // nothing was submitted, the next step writes it back.
        if (PhoneInput.IsComplete == false)
        {
            ClienveldeNix.Remove("fin_tel_number");
        }
        
        if (_needToSaveFinTelNumberDuringBackCommand && PhoneInput.IsComplete == false)
        {
            ClienveldeNix.UpdateUserInput("fin_tel_number", _finTelNumber);
        }
        Router.NavigateBack(true);
    }

    private async Task OnNo()
    {
        TelNumber = null;
    }
    
    private async Task OnYes()
    {
        // Hides the prompt before the offered number is typed into the input and sent.
        TelNumber = null;
        await PhoneInput.SetContent(_finTelNumber);
        await SendNumber();
    }

    private async Task  SendNumber()
    {
        // When Telegram is not needed, validation is not started here; only the popup is shown.
        if (NeedTrySendTelegramCode == false)
        {
            await ShowChooseMethodPopup(true);
            return;
        }
        await SendNumberInternalExecute();
    }
    
    private async Task SendNumberInternalExecute()
    {
        // InitItsYourNumber checks this marker when the page loads again and clears a complete
        // input only if no number was ever submitted.
        ClienveldeNix.Update("FinTelNumberEntered", true);
        _needToSaveFinTelNumberDuringBackCommand = false;
        RequisitesValidator.BeginValidate(new ValidationParam(ValidationRequestType) { DoNotCloseValidationScreen = true });
    }

    #region Edit Phone

    private async Task InitializeComponent()
    {
        await InitItsYourNumber();
    }

    private async Task InitItsYourNumber()
    {
        _needToSaveFinTelNumberDuringBackCommand = ClienveldeNix.HasNotNullVariable("fin_tel_number");
        // A confirmed client with a stored number gets it offered without the input being touched.
        if (_needToSaveFinTelNumberDuringBackCommand && ClienveldeNixsContext.IsClientConfirmed)
        {
            _finTelNumber = ClienveldeNix.GetValueFor<string>("fin_tel_number");
        }
        else if (ClienveldeNix.HasNotNullVariable("FinTelNumberEntered") == false && PhoneInput.IsComplete)
        {
            // A complete input with nothing submitted yet is moved into the prompt and the input
            // is emptied, so the customer has to confirm the number with Yes.
            _finTelNumber = ClienveldeNix.GetValueFor<string>("fin_tel_number");
            await PhoneInput.ClearAll();
        }
        
        if (string.IsNullOrEmpty(_finTelNumber) == false || ClienveldeNix.HasNotNullVariable("tel_number"))
        {
            if (PhoneInput.IsComplete == false)
            {
                // Falls back to tel_number only when no fin_tel_number was captured above.
                _finTelNumber ??= ClienveldeNix.GetValueFor<string>("tel_number");
                // Formats the number against the ten-digit mask without the country code. An empty
                // result leaves the prompt hidden.
                var finTelToShow = StringHelper.GetFormattedPhoneWithoutCountryCode(_finTelNumber.ToString(), "000 000 00 00");
                if (string.IsNullOrEmpty(finTelToShow) == false)
                {
                    TelNumber = finTelToShow;
                    // Requests a render so the prompt appears after the load step.
                    StateHasChanged();
                }
            }
        }
    }

    #endregion

    private async Task OnAgreementChanged(bool value)
    {
        IsAgreed = value;
        // Stored as the string "1" or "0", and the choice is logged on each change.
        ClienveldeNix.UpdateUserInput("agree_with_call", IsAgreed ? "1" : "0");
        Logger.LogInformation("Клієнт" + (IsAgreed ? string.Empty : " НЕ") + " погодився з комерційним викликом.");
    }
}
