/*
 * Drives card registration as a small state machine. OnFirstRenderAsync checks the feature and the
 * signed-in user, then listens on the NFC reader. A good read moves the page from WaitCard to
 * EnterPin, OnNextAsync takes the PIN twice, and RegisterAsync hands the card, the PIN and UserId
 * to the registration service. SetStatus always sets the message and the step together, and
 * ShowPin, which depends on the step, decides whether the markup shows the PIN box, keyboard and
 * Next button. Every ending, success or not, goes to Done, where cards are ignored and PIN entry
 * is hidden.
 */
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.CardRegistration;

[Layout(typeof(ServiceMenuLayout))]
[Route("/ServiceMenu/CardRegistration")]
public partial class CardRegistrationPage : Base.ServiceMenuBase
{
    /// <summary>
    /// Done is terminal: nothing on the page moves out of it, so the page must be opened again to
    /// register another card.
    /// </summary>
    private enum Step
    {
        WaitCard,
        EnterPin,
        ConfirmPin,
        Done
    }

    [Inject] public IDeviceSearchManager<INfcReader> CardReader { get; set; }

    [Inject] public ServiceCardRegistrationService RegistrationService { get; set; }

    [Inject] public ServiceCardSyncService SyncService { get; set; }

    public string StatusText { get; set; } = string.Empty;
    public string Pin { get; set; } = string.Empty;

    private Step _step = Step.WaitCard;
    /// <summary>
    /// _card holds the read card from an accepted HandleCardAsync until Finish or OnBackAsync.
    /// _firstPin holds the first entry only between EnterPin and ConfirmPin.
    /// </summary>
    private CardData _card;
    private string _firstPin;

    /// <summary>
    /// Drives the Next button's Disabled state with the same check that OnNextAsync repeats before
    /// acting.
    /// </summary>
    public bool PinIsReady => ServiceCardRegistrationService.IsValidPin(Pin);

    public bool ShowPin => _step is Step.EnterPin or Step.ConfirmPin;

    protected override async Task OnFirstRenderAsync()
    {
        await base.OnFirstRenderAsync();

        // When the feature is off or there is no engineer id, the step becomes Done without
        // subscribing to the reader, so no card is ever handled and the PIN box stays hidden.
        if (!await RegistrationService.IsEnabledAsync(PageDisposedToken))
        {
            SetStatus("Вхід по картці вимкнено для цього терміналу", Step.Done);
            return;
        }

        if (UserId <= 0)
        {
            SetStatus("Реєстрація картки доступна лише після входу під обліковим записом сервісного інженера", Step.Done);
            return;
        }

        SetStatus("Прикладіть банківську картку до NFC-рідера", Step.WaitCard);
        CardReaderSubscribe();
        // Unsubscribing and closing the reader are tied to page disposal. If the token is already
        // cancelled, Register runs the callback at once.
        PageDisposedToken.Register(CardReaderUnsubscribe);

        // Started without awaiting so the prompt shows at once. Its result and errors are not
        // observed here.
        _ = Task.Run(() => SyncService.RefreshPepperAsync(PageDisposedToken));
    }

    private void CardReaderSubscribe()
    {
        if (CardReader == null || !CardReader.Open())
            return;

        // Removing the handler before adding it keeps exactly one handler attached if subscription
        // runs again on the same device.
        CardReader.Device.CardInserted -= CardReaderOnCardInserted;
        CardReader.Device.CardInserted += CardReaderOnCardInserted;
    }

    private void CardReaderUnsubscribe()
    {
        if (CardReader?.Device == null)
            return;

        CardReader.Device.CardInserted -= CardReaderOnCardInserted;
        CardReader.Close();
    }

    private void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
    {
        // Failed reads and reads without data are dropped silently, and the page keeps waiting.
        if (e == null || e.Result != OperationResult.Ok || e.Value == null)
            return;

        var card = e.Value;

        // HandleCardAsync goes through InvokeOnUiAsync instead of being called from the reader
        // event directly. The returned task is not awaited.
        InvokeOnUiAsync(async () => await HandleCardAsync(card));
    }

    private async Task HandleCardAsync(CardData card)
    {
        // A tap after a card has been accepted, or after Done, is ignored, so the card cannot
        // change during PIN entry.
        if (_step != Step.WaitCard)
            return;

        if (!await RegistrationService.IsAllowedAsync(card, PageDisposedToken))
        {
            // The step stays WaitCard, so the engineer can tap a physical card next.
            SetStatus("Токенізовані картки (гаманці) на цьому терміналі заборонені. Прикладіть фізичну картку", Step.WaitCard);
            return;
        }

        _card = card;
        Pin = string.Empty;
        SetStatus("Картку прочитано. Задайте пінкод (4-8 цифр) і натисніть Далі", Step.EnterPin);
    }

    public async Task OnNextAsync()
    {
        if (!ShowPin)
            return;

        // Pin is copied once, so the value that is validated is the same one that is stored or
        // compared.
        var pin = Pin;

        if (!ServiceCardRegistrationService.IsValidPin(pin))
        {
            // An invalid entry keeps the current step, so a bad repeat does not discard the first
            // PIN.
            SetStatus("Пінкод має містити від 4 до 8 цифр", _step);
            return;
        }

        // Example: entering 1234 here stores it in _firstPin, clears the box and asks for the
        // repeat. Entering 1235 next fails the comparison below and restarts at EnterPin with both
        // entries dropped, while entering 1234 goes on to RegisterAsync.
        if (_step == Step.EnterPin)
        {
            _firstPin = pin;
            Pin = string.Empty;
            SetStatus("Повторіть пінкод і натисніть Далі", Step.ConfirmPin);
            return;
        }

        if (pin != _firstPin)
        {
            _firstPin = null;
            Pin = string.Empty;
            SetStatus("Пінкоди не збігаються. Задайте пінкод ще раз", Step.EnterPin);
            return;
        }

        _step = Step.Done;
        await RegisterAsync(pin);
    }

    private async Task RegisterAsync(string pin)
    {
        try
        {
            var result = await RegistrationService.RegisterAsync(_card, pin, UserId, PageDisposedToken);

            switch (result)
            {
                // Only success starts sending pending registrations, in the background and without
                // awaiting.
                case ServiceCardRegisterResult.Success:
                    Finish("Картку зареєстровано. На цьому терміналі вона діє одразу, на інших після підтвердження в студії");
                    _ = Task.Run(() => RegistrationService.SendPendingAsync(PageDisposedToken));
                    break;
                case ServiceCardRegisterResult.Disabled:
                    Finish("Вхід по картці вимкнено для цього терміналу");
                    break;
                case ServiceCardRegisterResult.NotConfigured:
                    Finish("Вхід по картці не налаштовано для цього терміналу");
                    break;
                case ServiceCardRegisterResult.Forbidden:
                    Finish("Токенізовані картки (гаманці) на цьому терміналі заборонені");
                    break;
                default:
                    Finish("Не вдалося зареєструвати картку");
                    break;
            }
        }
        catch (Exception e)
        {
            // Any exception from the service is logged and shown as the generic failure, and the
            // page still ends in Done.
            Logger.LogError(e, "Не вдалося зареєструвати картку входу");
            Finish("Не вдалося зареєструвати картку");
        }
    }

    private void Finish(string message)
    {
        // Clears the card and both PIN values before the final message, so none of them stays in
        // the page fields after the outcome.
        _card = null;
        _firstPin = null;
        Pin = string.Empty;
        SetStatus(message, Step.Done);
    }

    private void SetStatus(string message, Step step)
    {
        StatusText = message;
        _step = step;
        StateHasChangedSafe();
    }

    private async Task SelectInputAsync(Inputs.RegexInputs.Base.BaseInput args)
    {
        await args.ActivateInput(InputMediator);
    }

    public Task OnBackAsync()
    {
        // Only the card and the first PIN are dropped here, and Pin keeps its text. ClearContext
        // is turned off before the main service menu page is loaded.
        _card = null;
        _firstPin = null;
        ClearContext = false;
        UIManager.LoadServiceMenuMainPage();
        return Task.CompletedTask;
    }
        
}
