/*
 * Runs a combined kiosk page where a customer either enters a card number (typed or read by NFC)
 * or, on a second tab, an IBAN or a receiver phone, and then opens the configured payment service
 * with the collected variables. Initialization reads three service ids and their input configs
 * from ServiceDictionary and starts a lookup of which services exist. OnLoadedAsync awaits that
 * lookup and, unless both the card and IBAN services exist, redirects to the only one or navigates
 * back. Tab switching and field activation share _activeField, _ibanTabField and
 * _needActivateField, which OnAfterRenderAsync reads to activate one input after rendering. OnNext
 * dispatches on IsIbanMode to OpenServiceAsync, which calls CombinedPageAutoNext.Request before
 * loading and Consume if the target did not open.
 */
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.GroupedInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Iban;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.CreditCard;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.App.MediatR;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.Controls.Inputs.Factory.Data;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard;

public class CreditCardVM : CardNumberEnterVM
{
    /// <summary>
    /// Keys read from ServiceDictionary in ApplyServiceSettings; each value is a service id, and 0
    /// (absent) counts as not configured everywhere below.
    /// </summary>
    public const string CreditCardServiceIdParam = "CreditCardServiceId";
    public const string IbanServiceIdParam = "IbanServiceId";
    public const string IbanTransferServiceIdParam = "IbanTransferServiceId";

    /// <summary>
    /// Variable name under which OnNextIban passes the built phone to the transfer service.
    /// </summary>
    public const string ReceiverPhoneKey = "receiver_phone";

    /// <summary>
    /// Input names passed to InputFactory.GetInputConfig for each service's field settings.
    /// </summary>
    private const string CardInputName = "AgreementID";
    private const string IbanInputName = "IbanEnter";
    private const string PhoneInputName = "Phone";

    /// <summary>
    /// Fallbacks used when the IBAN config lacks a value. The pattern has 2+6+4+4+4+4+3 = 27 star
    /// positions after "UA", matching the complete mask of exactly 27 digits, while the process
    /// mask accepts 0 to 27 digits during typing.
    /// </summary>
    private const string DefaultIbanDisplayPattern = "UA ** ****** **** **** **** **** ***";
    private const string DefaultIbanMask = @"^\d{27}$";
    private const string DefaultIbanProcessMask = @"^\d{0,27}$";
    private const string DefaultPhoneDisplayPattern = "+38 (***) *** ** **";

    /// <summary>
    /// Option looked up only on the credit card service, in ApplyNfcSkipSetting.
    /// </summary>
    private const string SkipPageWhenReadingViaNfcParam = "SkipPageWhenReadingViaNFC";

    /// <summary>
    /// Start as empty objects so the mask and pattern properties never dereference null;
    /// GetInputConfig also never returns null.
    /// </summary>
    private InputParamData _cardInputConfig = new();
    private InputParamData _ibanInputConfig = new();
    private InputParamData _phoneInputConfig = new();

    private int _creditCardServiceId;
    private int _ibanServiceId;
    private int _ibanTransferServiceId;

    private bool _hasCardService;
    private bool _hasIbanService;

    /// <summary>
    /// _ibanTabField remembers the last activated IBAN-tab input (IBAN or phone) so returning to
    /// that tab reactivates it. _needActivateField starts true so the first render activates a
    /// field, and _servicesLookup starts completed so awaiting it is valid at any time.
    /// </summary>
    private BaseInput _activeField;
    private BaseInput _ibanTabField;
    private bool _needActivateField = true;
    private Task _servicesLookup = Task.CompletedTask;

    [Inject]
    public IInputMediator InputMediator { get; set; }

    [Inject]
    public AreYouHereService AreYouHereService { get; set; }

    protected CreditCardInput CreditCardInput { get; set; }
    protected IbanInput IbanInput { get; set; }
    protected PhoneInput PhoneInput { get; set; }

    public bool InputComplete { get; set; }
    protected bool IsIbanMode { get; set; }
    protected bool HasPhoneTransfer { get; private set; }
    protected bool IsIbanComplete { get; set; }
    protected bool IsPhoneComplete { get; set; }

    /// <summary>
    /// Unlike the IBAN masks, the card masks have no local fallback and come straight from the
    /// config.
    /// </summary>
    protected string CardDisplayPattern => _cardInputConfig.DisplayPattern.GetValueOrDefault("****************");
    protected string CardCompleteMask => _cardInputConfig.CompleteMask;
    protected string CardProcessMask => _cardInputConfig.ProcessMask;

    protected string IbanDisplayPattern => CombinatedCreditCardRules.NormalizeIbanDisplayPattern(_ibanInputConfig.DisplayPattern)
        ?? DefaultIbanDisplayPattern;
    protected string IbanFullMask => _ibanInputConfig.FullMask ?? DefaultIbanMask;
    protected string IbanCompleteMask => _ibanInputConfig.CompleteMask ?? DefaultIbanMask;
    protected string IbanProcessMask => _ibanInputConfig.ProcessMask ?? DefaultIbanProcessMask;

    /// <summary>
    /// A configured Mask takes precedence over DisplayPattern; the default applies only when both
    /// are null.
    /// </summary>
    protected string PhoneDisplayPattern => _phoneInputConfig.Mask ?? _phoneInputConfig.DisplayPattern ?? DefaultPhoneDisplayPattern;
    protected IEnumerable<string> PhoneCodes => _phoneInputConfig.Codes;

    protected override bool IsNextButtonDisabled => !CombinatedCreditCardRules.CanProceed(
        IsAgreed, IsIbanMode, InputComplete, IsIbanComplete, HasPhoneTransfer, IsPhoneComplete);

    public override bool CloseWindowsAllAfterLoad => false;

    /// <summary>
    /// Settings are read before the base initialization; the NFC skip option is applied after it,
    /// so a present option decides NeedSkipCardPage.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        UIManager.ShowValidationWindow();

        ApplyServiceSettings();
        CombinedPageAutoNext.Consume(GlobalVariables);

        await base.OnInitializedAsync();
        ApplyNfcSkipSetting();

        // Stored so RedirectIfNotCombinedAsync awaits this same lookup instead of querying the
        // services again.
        _servicesLookup = LookupServicesAsync();
        await _servicesLookup;
    }

    /// <summary>
    /// The option is read first as a string to detect that it is set; when it is missing or empty,
    /// NeedSkipCardPage keeps its existing value.
    /// </summary>
    private void ApplyNfcSkipSetting()
    {
        if (_creditCardServiceId <= 0)
        {
            return;
        }

        var skipOption = ServiceDictionary.GetValue<string>(_creditCardServiceId, SkipPageWhenReadingViaNfcParam);

        if (string.IsNullOrEmpty(skipOption))
        {
            return;
        }

        NeedSkipCardPage = ServiceDictionary.GetValue<bool>(_creditCardServiceId, SkipPageWhenReadingViaNfcParam);
    }

    /// <summary>
    /// Runs the three checks one after another; each yields false for a non-positive id, a null
    /// result or an exception.
    /// </summary>
    private async Task LookupServicesAsync()
    {
        _hasCardService = await ServiceExistsAsync(_creditCardServiceId);
        _hasIbanService = await ServiceExistsAsync(_ibanServiceId);
        HasPhoneTransfer = await ServiceExistsAsync(_ibanTransferServiceId);
    }

    /// <summary>
    /// Returns true when the page has navigated away. Example: card id 15 found and IBAN id 0 gives
    /// a redirect to service 15; neither found gives a warning and NavigateBack.
    /// </summary>
    private async Task<bool> RedirectIfNotCombinedAsync()
    {
        await _servicesLookup;

        if (_hasCardService && _hasIbanService)
        {
            return false;
        }

        // Set for both the back and the redirect branch, since this page is being left either way.
        NeedSkipThisPage = true;

        if (!_hasCardService && !_hasIbanService)
        {
            Logger.LogWarning(
                $"Сервіси поповнення картки ({CreditCardServiceIdParam}) та IBAN ({IbanServiceIdParam}) " +
                $"не знайдені для сервісу {ClienveldeNix?.ServiceId}. Повернення назад.");

            UIManager.NavigateBack();
            return true;
        }

        var redirectServiceId = _hasCardService ? _creditCardServiceId : _ibanServiceId;

        Logger.LogInformation(
            $"Для сервісу {ClienveldeNix?.ServiceId} задано лише {(_hasCardService ? "сервіс поповнення картки" : "сервіс IBAN")} " +
            $"({redirectServiceId}). Перехід на нього.");

        ClienveldeNixsContext.RemoveInvalidPayments();

        await Mediator.Send(new LoadService(new ServiceDto { Id = redirectServiceId })
        {
            PushCurrentToHistory = false
        });

        return true;
    }

    private void ApplyServiceSettings()
    {
        // Each id defaults to 0 when the key is absent.
        _creditCardServiceId = ServiceDictionary.GetValue<int>(CreditCardServiceIdParam, 0);
        _ibanServiceId = ServiceDictionary.GetValue<int>(IbanServiceIdParam, 0);
        _ibanTransferServiceId = ServiceDictionary.GetValue<int>(IbanTransferServiceIdParam, 0);

        _cardInputConfig = GetInputConfig(_creditCardServiceId, CardInputName);
        _ibanInputConfig = GetInputConfig(_ibanServiceId, IbanInputName);
        _phoneInputConfig = GetInputConfig(_ibanTransferServiceId, PhoneInputName);
    }

    /// <summary>
    /// A positive id asks for the service-specific config, otherwise the id-less overload; a null
    /// factory or a null result gives a new empty InputParamData.
    /// </summary>
    private InputParamData GetInputConfig(int serviceId, string inputName)
    {
        return (serviceId > 0
            ? InputFactory?.GetInputConfig(inputName, serviceId)
            : InputFactory?.GetInputConfig(inputName))
            ?? new InputParamData();
    }

    /// <summary>
    /// Errors are logged rather than thrown, so a failed load counts the same as a missing service.
    /// </summary>
    private async Task<bool> ServiceExistsAsync(int serviceId)
    {
        if (serviceId <= 0)
        {
            return false;
        }

        try
        {
            var service = await Mediator.Send(new GetServiceById(serviceId));

            if (service is not null)
            {
                return true;
            }

            Logger.LogWarning($"Сервіс {serviceId} з параметрів сторінки не знайдено.");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Не вдалося завантажити сервіс {serviceId}.");
        }

        return false;
    }

    /// <summary>
    /// After a redirect nothing else runs, and popup windows are left open for the target service.
    /// </summary>
    protected override async Task OnLoadedAsync()
    {
        if (await RedirectIfNotCombinedAsync())
        {
            NeedCloseDialogPopupWindows = false;
            return;
        }

        // LastCard is assigned inside the condition. Only when the payment has no acc_number is
        // the card reader value taken as the PAN, which may skip the page at once.
        if (string.IsNullOrEmpty(LastCard = ClienveldeNix?.Variables.TryGetStringValueFor("acc_number")))
        {
            var accNumber = ClienveldeNix?.Variables.TryGetStringValueFor("card_reader_value");
            await SetPanAsync(accNumber);

            if (await SkipPageIfNeeded())
            {
                return;
            }
        }

        UIManager.CloseAllWindows(true);

        await base.OnLoadedAsync();
    }

    /// <summary>
    /// On the card tab the target is always CreditCardInput; on the IBAN tab it is the last
    /// activated IBAN-tab field, or IbanInput. Component references can be null before they render,
    /// so the flag stays set until a target exists.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        var target = !IsIbanMode
            ? CreditCardInput
            : _ibanTabField ?? IbanInput;

        if (_needActivateField && target is not null)
        {
            // Cleared before the await so a render arriving during activation does not activate
            // again.
            _needActivateField = false;
            await ActivateFieldAsync(target);
        }
    }

    protected bool IsActiveField(BaseInput input) => input is not null && _activeField == input;

    /// <summary>
    /// Selecting the current tab is a no-op; otherwise the next render activates that tab's field.
    /// </summary>
    protected async Task SelectTabAsync(bool isIbanMode)
    {
        if (IsIbanMode == isIbanMode)
        {
            return;
        }

        IsIbanMode = isIbanMode;
        _needActivateField = true;

        await InvokeAsync(StateHasChanged);
    }

    protected async Task ActivateFieldAsync(BaseInput input)
    {
        // Re-activating the active field is skipped, so ActivateInput runs once per change.
        if (input is null || _activeField == input)
        {
            return;
        }

        _activeField = input;

        if (input == IbanInput || input == PhoneInput)
        {
            _ibanTabField = input;
        }

        await input.ActivateInput(InputMediator);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Skips only when a PAN was read and NeedSkipCardPage is set. OnNext follows IsIbanMode, which
    /// CardReaderOnCardInserted resets to the card tab beforehand.
    /// </summary>
    private async Task<bool> SkipPageIfNeeded()
    {
        if (!string.IsNullOrEmpty(Pan) && NeedSkipCardPage)
        {
            Logger.LogInformation("Перехід на наступну сторінку по прараметру SkipPageWhenReadingViaNFC.");

            NeedCloseDialogPopupWindows = false;
            NeedSkipThisPage = true;
            await OnNext();
            return true;
        }

        return false;
    }

    public async Task OnNext()
    {
        if (IsIbanMode)
        {
            await OnNextIban();
            return;
        }

        await OnNextCard();
    }

    /// <summary>
    /// Copies the card reader variables and adds acc_number with the current Pan.
    /// </summary>
    private Task OnNextCard()
    {
        var variables = GetCardReaderVariables();

        variables.Add(new Variable("acc_number", Pan, VariableType.Undefined));

        return OpenServiceAsync(_creditCardServiceId, variables);
    }

    private List<Variable> GetCardReaderVariables()
    {
        var variables = new List<Variable>();

        foreach (var key in ValidationDataKey.CardReaderVariables)
        {
            // Only variables that exist and have a non-null value are passed on, each wrapped in a
            // new Variable.
            if (ClienveldeNix?.Variables.TryGetVariable(key, out var variable) == true && variable.Value is not null)
            {
                variables.Add(new Variable(variable));
            }
        }

        return variables;
    }

    /// <summary>
    /// A complete IBAN wins over a complete phone; with neither complete the method does nothing.
    /// An IBAN that fails ValidateBankAccount shows a message and stays on the page.
    /// </summary>
    private async Task OnNextIban()
    {
        if (IsIbanComplete)
        {
            var iban = CombinatedCreditCardRules.BuildIban(IbanInput?.Content);

            if (!global::Utilities.AccountsValidator.ValidateBankAccount(iban))
            {
                Logger.LogWarning($"IBAN {iban} не пройшов перевірку.");
                UIManager.ShowInfoMessageBox(2411, 7);
                return;
            }

            await OpenServiceAsync(_ibanServiceId, new[] { new Variable("iban", iban, VariableType.Undefined) });
            return;
        }

        if (HasPhoneTransfer && IsPhoneComplete && PhoneInput is not null)
        {
            var phone = CombinatedCreditCardRules.BuildReceiverPhone(
                PhoneDisplayPattern,
                PhoneInput.PatternTokenValue,
                PhoneInput.Content);

            await OpenServiceAsync(_ibanTransferServiceId, new[] { new Variable(ReceiverPhoneKey, phone, VariableType.Undefined) });
        }
    }

    private async Task OpenServiceAsync(int serviceId, IReadOnlyList<Variable> variables)
    {
        // A non-positive id only logs the variable names, so no service is loaded.
        if (serviceId <= 0)
        {
            Logger.LogWarning($"Сервіс для переходу не заданий (змінні: {string.Join(", ", variables.Select(x => x.Name))}).");
            return;
        }

        ClienveldeNixsContext.RemoveInvalidPayments();

        CombinedPageAutoNext.Request(GlobalVariables!);
        UIManager.ShowValidationWindow();

        await Mediator.Send(new LoadService(new ServiceDto { Id = serviceId }, false)
        {
            Variables = variables,
            NeedCloseDialogWindow = false,
            PushCurrentToHistory = false
        });

        // Success is judged by the current service id after the send; on mismatch the auto-next
        // request is consumed and the dialog window closed.
        if (ClienveldeNixsContext.CurrentServiceId != serviceId)
        {
            Logger.LogWarning($"Не вдалося відкрити сервіс {serviceId} з комбінованої сторінки.");
            CombinedPageAutoNext.Consume(GlobalVariables!);
            UIManager.CloseDialogWindow(true);
        }
    }

    private async Task OnOffer()
    {

    }

    /// <summary>
    /// An NFC read while on the IBAN tab first switches to the card tab, so a skip via
    /// SkipPageIfNeeded goes through OnNextCard.
    /// </summary>
    protected override async Task<SuccessProcessResult> CardReaderOnCardInserted(global::Interfaces.CardData card)
    {
        if (IsIbanMode)
        {
            Logger.LogInformation("Зчитано картку по NFC — перехід на вкладку з номером картки.");
            await SelectTabAsync(false);
        }

        SuccessProcessResult processResult = await base.CardReaderOnCardInserted(card);

        try
        {
            if (card is not null)
            {
                if (ValidateCardNumber(card.Number))
                {
                    await ClearByCardreader(card.Number);
                    await SetPanAsync(card.Number);
                    // The dialog stays open when the page was skipped, because the next service
                    // took over.
                    processResult.NeedCloseDialogWindow = !await SkipPageIfNeeded();
                    return processResult;
                }

                // A number that fails ValidateCardNumber shows the unsupported-card popup with
                // ClearCardDataAsync as its callback and keeps the dialog open.
                UIManager.ShowCreditСardNotSupportedPopup(card.Number, 30, ClearCardDataAsync);
                processResult.NeedCloseDialogWindow = false;

                Logger.LogInformation("BIN карти не збігаються з налаштованим BIN.");
            }
        }
        catch (Exception e)
        {
            // Exceptions are logged and the result from the base handler is still returned.
            Logger.Error(e);
        }

        return processResult;
    }
}
