/*
 * Drives the kiosk's service menu page: it turns cash validator events into a status text and
 * enabled/disabled button states, exposes the payment receiver's printers as reactive DTOs, and
 * streams connectivity checks into a console string shown on the page. The payments receiver is
 * the shared owner of the validator and printers. The constructor marks it as serving the service
 * menu, and OnDisposeAsync clears that flag after detaching the validator. InitValidator and
 * UninitValidator must stay paired: every event handler attached in one is detached in the other.
 * Printer test prints from every instance of this page are serialized through one static
 * semaphore, and both printer collections are addressed by the same index.
 */
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using AutoMapper;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.EventHandlers;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Data.BusinessObjects.Commands;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks.Network;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Modules.Connection;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Galdelin.Kiosk.Modules.Downloaders.Remote.Interfaces;
using Galdelin.Kiosk.Processing.Certificates.Common.Objects;
using Galdelin.Kiosk.Processing.Certificates.Common.Requests;
using Galdelin.Kiosk.Processing.Certificates.Common.Requests.Certificates;
using DotNetify;
using Interfaces;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using MediatR;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.App.ViewModels.Base.Buttons;
using Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu.ReactiveModels;
using Galdelin.Kiosk.Controls.Context;
using Galdelin.Kiosk.Controls.Context.KeyboardPopUps;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Internet;
using Galdelin.Kiosk.Data.Handlers.Requests.Internet;
using Galdelin.Kiosk.Interfaces.DependencyInjection;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common;
using Interfaces.CashValidator;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

/// <summary>
/// Represents the view model for the service menu main page.
/// </summary>
[PublicAPI]
[Timeoutable(timeoutTime: 300)]
public partial class ServiceMenuMainVM : ReactiveVM
{
    private ILogger<ServiceMenuMainVM> _logger;
    private readonly IRouterContext _router;
    private readonly IPaymentsReceiver _paymentsReceiver;
    private readonly INetworkDeviceManager _networkDeviceManager;
    private readonly IPingService _pingService;
    private readonly IMapper _mapper;
    private readonly SettingsConfig.SettingsManager _settingsManager;
    private readonly IRemoteController _remoteController;
    private readonly IServiceMenuContext _serviceMenuContext;
    private readonly IMediator _mediator;
    private readonly IUpdatesApiClient _updatesApiClient;

    private readonly IPopupContext _popupContext;
    private readonly IPopUpKeyboardsContext _popUpKeyboardsContext;
    /// <summary>
    /// Read afresh from the payments receiver on every access, so after InitializeValidator it can
    /// return a different instance than the one whose events were subscribed; code that detaches
    /// handlers therefore has to run before reinitialization.
    /// </summary>
    private ICashValidator? _cashValidator => _paymentsReceiver.Validator;

    /// <summary>
    /// Copied from the service menu context at construction and bound to the page.
    /// </summary>
    public ReactiveProperty<string?> UserLogin { get; }

    public ReactiveProperty<string?> UserName { get; }

    /// <summary>
    /// Used as the sender id when standard commands are sent; a value of 0 is sent as null.
    /// </summary>
    public ReactiveProperty<int> UserId { get; }

    /// <summary>
    /// Gets the URI of the server.
    /// </summary>
    protected Uri KioskApiURL
    {
        get
        {
            // Parses the configured API address as an absolute URI; a null setting or a bare host
            // name with no scheme makes TryCreate fail and leaves the out value null.
            var uriResult = Uri.TryCreate(_settingsManager.Settings.NetworkSettings.KioskApiURL, UriKind.Absolute, out var kioskApiURL);

            // The fixed fallback keeps ping and traceroute working with some host rather than
            // throwing when the setting cannot be parsed.
            return kioskApiURL ?? new Uri("https://www.x.com");
        }
    }

    /// <summary>
    /// Gets or sets the validator reactive value.
    /// </summary>
    public ReactiveProperty<ReactiveValidator> Validator { get; private set; }

    /// <summary>
    /// Gets or sets the validator buttons reactive value.
    /// </summary>
    public ReactiveProperty<ValidatorButtons> ValidatorButtons { get; private set; }

    /// <summary>
    /// Gets the validator reactive value.
    /// </summary>
    protected ReactiveValidator ReactiveValidator => Validator.Value as ReactiveValidator;

    /// <summary>
    /// Gets the validator buttons reactive value.
    /// </summary>
    protected ValidatorButtons VButtons => ValidatorButtons.Value as ValidatorButtons;

    /// <summary>
    /// Holds the network adapter list shown on the page.
    /// </summary>
    public ReactiveProperty<IEnumerable<NetworkDeviceDto>> NetworkDevices { get; private set; }

    /// <summary>
    /// Toggled together with PingCommandBtn and TracertCommandBtn by EnablePingButtons, so only one
    /// connectivity check writes into ConsoleConnection at a time.
    /// </summary>
    public ButtonProps TestConnectionBtn { get; private set; }

    public ButtonProps PingCommandBtn { get; private set; }

    public ButtonProps TracertCommandBtn { get; private set; }

    /// <summary>
    /// Static, so every instance of this page shares it; OnTestPrintClick and
    /// OnTestPrintBarcodesClick both try-enter with a zero timeout, so a second test print request
    /// is dropped rather than queued.
    /// </summary>
    private static readonly SemaphoreSlim _semaphoreTestPrintCommand = new(1, 1);

    /// <summary>
    /// Gets the console output for the connection.
    /// </summary>
    public string ConsoleConnection { get => Get<string>(); set => Set(value); }

    /// <summary>
    /// Gets the printer devices.
    /// </summary>
    public ReactiveProperty<IEnumerable<PrinterDeviceDto>> PrinterDevices { get; private set; }

    /// <summary>
    /// Gets the value of the printer devices.
    /// </summary>
    public IEnumerable<PrinterDeviceDto>? PrinterDevicesValue => PrinterDevices.Value as IEnumerable<PrinterDeviceDto>;

    /// <summary>
    /// Its disabled state follows the payments receiver's CanSearchPrinter flag through the
    /// subscription in InitPrinters.
    /// </summary>
    public ButtonProps SearchPrinterBtn { get; private set; }

    /// <summary>
    /// Re-pushed to the client whenever the payments receiver emits a change, via the last
    /// subscription in InitPrinters.
    /// </summary>
    public ButtonProps ClearPrinterQueueBtn { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceMenuMainVM"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="settingsManager">The settings manager.</param>
    /// <param name="remoteController">The remote controller.</param>
    /// <param name="serviceMenuContext">The service menu context.</param>
    /// <param name="router">The router.</param>
    /// <param name="paymentsReceiver">The payments receiver.</param>
    /// <param name="networkDeviceManager">The network configuration manager.</param>
    /// <param name="pingService">The ping service.</param>
    /// <param name="mapper">The mapper.</param>
    /// <param name="mediator">The mediator.</param>
    /// <param name="updatesApiClient">The updates API client.</param>
    /// <param name="popupContext">The popup context.</param>
    /// <param name="popUpKeyboardsContext">The popup keyboards context.</param>
    public ServiceMenuMainVM(ILogger<ServiceMenuMainVM> logger, SettingsConfig.SettingsManager settingsManager, IRemoteController remoteController, IServiceMenuContext serviceMenuContext, IRouterContext router, IPaymentsReceiver paymentsReceiver, INetworkDeviceManager networkDeviceManager, IPingService pingService, IMapper mapper, IMediator mediator, IUpdatesApiClient updatesApiClient, IPopupContext popupContext, IPopUpKeyboardsContext popUpKeyboardsContext)
    {
        _logger = logger;

        _settingsManager = settingsManager;
        _router = router;
        _paymentsReceiver = paymentsReceiver;
        // Set before anything else touches the receiver and reset to false in OnDisposeAsync, so
        // the flag covers the whole lifetime of the page.
        _paymentsReceiver.ServiceMenuActive = true;
        _networkDeviceManager = networkDeviceManager;
        _pingService = pingService;
        _mapper = mapper;
        _mediator = mediator;
        _remoteController = remoteController;
        _popupContext = popupContext;
        _popUpKeyboardsContext = popUpKeyboardsContext;

        // Each context value becomes a reactive property so the page can bind to it.
        UserLogin = serviceMenuContext.UserLogin.ToReactiveProperty();
        UserName = serviceMenuContext.UserName.ToReactiveProperty();
        UserId = serviceMenuContext.UserId.ToReactiveProperty();
        _serviceMenuContext = serviceMenuContext;

        // validator
        Validator = new ReactiveProperty<ReactiveValidator>(new ReactiveValidator(MakeModelParams(nameof(Validator)), _cashValidator));
        // Both Validator and ValidatorButtons must exist before InitValidator runs, because the
        // state handlers it may call immediately dereference ReactiveValidator and VButtons.
        ValidatorButtons = new ReactiveProperty<ValidatorButtons>(new ValidatorButtons(MakeModelParams(nameof(ValidatorButtons))));
        // Subscribes to the validator and replays its current state into the buttons.
        InitValidator();

        // printer
        InitPrinters();

        // network
        InitNetworkAdapters();

        _updatesApiClient = updatesApiClient;
    }

    /// <summary>
    /// Handles the click event for the test connection button.
    /// </summary>
    public async Task OnTestConnectionBtnClick()
    {
        // Disables all three connectivity buttons so a ping or traceroute cannot interleave its
        // output with this check.
        EnablePingButtons(enabled: false);

        // Replaces the console contents instead of appending, which clears output from any earlier
        // check.
        PrintConnectionConsole($"Перевірка з'єднання ...\nАктивний адаптер: {_networkDeviceManager?.CurrentInterface?.Name}");

        // PingAsync yields a bool that UpdateConnectionStatus turns into the status text.
        var networkStatus = await _pingService.PingAsync();

        UpdateConnectionStatus(networkStatus);

        EnablePingButtons(enabled: true);
    }

    #region Ping commands

    public async Task OnPingCommandBtnClick()
    {
        try
        {
            // Buttons are disabled before the try body, and the finally re-enables them on every
            // exit path, including the early return for an unusable host.
            EnablePingButtons(enabled: false);

            // Clears the console so the streamed output starts on an empty screen.
            PrintConnectionConsole(string.Empty);

            // The host comes from KioskApiURL, so an unparsable setting means the fallback host
            // gets pinged.
            var host = KioskApiURL.Host;

            // CheckHostName returns Unknown for an empty host or one with invalid characters; the
            // method then leaves without running any command.
            if (Uri.CheckHostName(host) == UriHostNameType.Unknown)
                return;

            // Picks the platform's count flag; for example, on Linux with host api.example this
            // builds "ping -c 10 api.example", and on Windows it builds "ping -n 10 api.example".
            var cmdCommand = $"ping {(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "-n" : "-c")} 10 {host}";   // cmd command

            // PrintLineConnectionConsole is handed in as the string callback, so every text it
            // receives is appended to the console as its own line.
            await CmdCommand.RunCmdCommandAsync(cmdCommand, PrintLineConnectionConsole);
        }
        catch (Exception e)
        {
            // Failures are logged and swallowed so the finally still re-enables the buttons.
            _logger.LogError(e.Message, e);
        }
        finally
        {
            EnablePingButtons(enabled: true);
        }
    }

    public async Task OnTracertCommandBtnClick()
    {
        try
        {
            EnablePingButtons(enabled: false);

            PrintConnectionConsole(string.Empty);

            var host = KioskApiURL.Host;

            if (Uri.CheckHostName(host) == UriHostNameType.Unknown)
                return;

            // Windows names the tool tracert and other platforms name it traceroute; the host is
            // the only argument.
            var cmdCommand = $"{(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "tracert" : "traceroute")} {host}";  // cmd command

            // Output is streamed into the console the same way as for ping.
            await CmdCommand.RunCmdCommandAsync(cmdCommand, PrintLineConnectionConsole);
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message, e);
        }
        finally
        {
            EnablePingButtons(enabled: true);
        }
    }

    #endregion

    /// <summary>
    /// Enables or disables ping buttons.
    /// </summary>
    /// <param name="enabled">if set to <c>true</c> [enabled].</param>
    private void EnablePingButtons(bool enabled)
    {
        // The flag is inverted because the buttons expose a disabled state rather than an enabled
        // one.
        TestConnectionBtn.SetIsDisabled(!enabled);
        PingCommandBtn.SetIsDisabled(!enabled);
        TracertCommandBtn.SetIsDisabled(!enabled);
    }

    /// <summary>
    /// Updates the connection status.
    /// </summary>
    /// <param name="status">if set to <c>true</c> [status].</param>
    private void UpdateConnectionStatus(bool status)
    {
        // Overwrites the console with a one-line status chosen by the ping result, followed by the
        // active adapter name, which is empty when the network manager or its current interface is
        // null.
        PrintConnectionConsole($"З'єднання {(status ? "наявне" : "відсутнє")}\nАктивний адаптер: {_networkDeviceManager?.CurrentInterface?.Name} \n");
    }

    /// <summary>
    /// Prints a line to the connection console.
    /// </summary>
    /// <param name="text">The text to print.</param>
    private void PrintLineConnectionConsole(string text)
    {
        // Appends the text and a line break to the current buffer and stores the result in
        // ConsoleConnection; for example, a buffer "a\n" and text "b" become "a\nb\n".
        PrintConnectionConsole(ConsoleConnection = ConsoleConnection + text + Environment.NewLine);
    }

    /// <summary>
    /// Prints text to the connection console.
    /// </summary>
    /// <param name="text">The text to print.</param>
    private void PrintConnectionConsole(string text)
    {
        // Goes through the base view model's Set, so the page sees the new console text on the
        // next push.
        ConsoleConnection = text;
    }

    #region Validator (bills)

    /// <summary>
    /// Initializes the validator.
    /// </summary>
    private void InitValidator()
    {
        // Reads the instance once so the open check, the state switch and the subscriptions all
        // use the same validator.
        var cashValidator = _cashValidator;

        // Without an open validator nothing is subscribed and the validator buttons keep their
        // initial state.
        if (cashValidator is
            {
                IsOpen: true
            })
        {
            // Replays the matching handler for a state the device already holds, so the page shows
            // it without waiting for a new event; every other state leaves the display as created.
            switch (cashValidator.CurrentState)
            {
                case ValidatorState.Disabled:
                    ValidatorOnDisabled(this, EventArgs.Empty);
                    break;

                case ValidatorState.CassetteRemoved:
                    ValidatorOnCassetteRemoved(this, EventArgs.Empty);
                    break;

                case ValidatorState.CassetteFull:
                    ValidatorOnCassetteFull(this, EventArgs.Empty);
                    break;
            }

            // Every handler attached here has a matching detach in UninitValidator; adding an
            // event to one list without the other leaves the validator holding a reference to this
            // page.
            cashValidator.AcceptingBill += ValidatorOnAcceptingBill;
            cashValidator.BillJammed += ValidatorOnBillJammed;
            cashValidator.BillReturned += ValidatorOnBillReturned;
            cashValidator.Busy += ValidatorOnBusy;
            cashValidator.CassetteFull += ValidatorOnCassetteFull;
            cashValidator.CassetteRemoved += ValidatorOnCassetteRemoved;
            cashValidator.Cheated += ValidatorOnCheated;
            cashValidator.Disabled += ValidatorOnDisabled;
            cashValidator.EscrowBill += ValidatorOnEscrowBill;
            cashValidator.Failure += ValidatorOnFailure;
            cashValidator.HoldingBill += ValidatorOnHoldingBill;
            cashValidator.Idling += ValidatorOnIdling;
            cashValidator.Initializing += ValidatorOnInitializing;
            cashValidator.Pause += ValidatorOnPause;
            cashValidator.RejectingBill += ValidatorOnRejectingBill;
            cashValidator.ReturningBill += ValidatorOnReturningBill;
            cashValidator.SmartEmptied += ValidatorOnSmartEmptied;
            cashValidator.SmartEmptying += ValidatorOnSmartEmptying;
        }
    }

    /// <summary>
    /// Uninitializes the validator, disabling and unsubscribing from events if necessary.
    /// </summary>
    private void UninitValidator()
    {
        // Disables the device before detaching handlers; the empty catch keeps dispose and
        // reinitialization from failing on any error here.
        try
        {
            DisableValidator();

            var cashValidator = _cashValidator;

            // Uses the same open check as InitValidator.
            if (cashValidator is
                {
                    IsOpen: true
                })
            {
                cashValidator.AcceptingBill -= ValidatorOnAcceptingBill;
                cashValidator.BillJammed -= ValidatorOnBillJammed;
                cashValidator.BillReturned -= ValidatorOnBillReturned;
                cashValidator.Busy -= ValidatorOnBusy;
                cashValidator.CassetteFull -= ValidatorOnCassetteFull;
                cashValidator.CassetteRemoved -= ValidatorOnCassetteRemoved;
                cashValidator.Cheated -= ValidatorOnCheated;
                cashValidator.Disabled -= ValidatorOnDisabled;
                cashValidator.EscrowBill -= ValidatorOnEscrowBill;
                cashValidator.Failure -= ValidatorOnFailure;
                cashValidator.HoldingBill -= ValidatorOnHoldingBill;
                cashValidator.Idling -= ValidatorOnIdling;
                cashValidator.Initializing -= ValidatorOnInitializing;
                cashValidator.Pause -= ValidatorOnPause;
                cashValidator.RejectingBill -= ValidatorOnRejectingBill;
                cashValidator.ReturningBill -= ValidatorOnReturningBill;
                cashValidator.SmartEmptied -= ValidatorOnSmartEmptied;
                cashValidator.SmartEmptying -= ValidatorOnSmartEmptying;
            }
        }
        catch { }
    }

    /// <summary>
    /// Disables the validator.
    /// </summary>
    private void DisableValidator()
    {
        // Disable is attempted only on an open device; an exception is logged and not rethrown.
        if (_cashValidator is { IsOpen: true })
        {
            try
            {
                _cashValidator.Disable();
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
            }
        }
    }

    /// <summary>
    /// Sets the disabled state of the buttons on initialization.
    /// </summary>
    private void ValidatorOnInitializing(object? sender, EventArgs e)
    {
        // Every state handler follows one pattern: set the status text, set the Test, ReInit and
        // Stack buttons for that state, then PushUpdates to send the changes to the client. While
        // the device initializes, both Test and ReInit are locked.
        ReactiveValidator.SetState("Ініціалізація пристрою");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Sets the disabled state of the buttons and updates the UI when the validator is idling.
    /// </summary>
    private void ValidatorOnIdling(object? sender, EventArgs e)
    {
        // In idle the device is waiting for a bill, so Test is enabled and relabelled. Pressing it
        // now goes through the Idling branch of OnTestBillValidatorButtonClick and disables the
        // device. Stack stays disabled because nothing is in escrow.
        ReactiveValidator.SetState("Очікування купюри");

        VButtons.Test.SetIsDisabled(false);

        VButtons.ReInit.SetIsDisabled(false);

        VButtons.Stack.SetIsDisabled(true);

        VButtons.Test.SetContent("Завершити", true);

        PushUpdates();
    }

    /// <summary>
    /// Sets the disabled state of the buttons and updates the validator state when a bill is accepted.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ValidatorOnAcceptingBill(object? sender, EventArgs e)
    {
        // All three buttons are locked while the inserted bill is being checked.
        ReactiveValidator.SetState("Купюра прийнята та перевіряється");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(true);

        VButtons.Stack.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Sets the disabled state of the buttons and updates the validator state when a bill passes the test.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ValidatorOnEscrowBill(object? sender, EscrowBillEventArgs e)
    {
        // With a bill in escrow, Test is relabelled and maps to ReturnBill in the EscrowBill
        // branch, and Stack is enabled for OnStackBillValidatorButtonClick. ReInit stays locked so
        // the held bill is not interrupted.
        ReactiveValidator.SetState($"Купюра номіналом {e.Denomination} пройшла перевірку");

        VButtons.Test.SetIsDisabled(false);

        VButtons.ReInit.SetIsDisabled(true);

        VButtons.Stack.SetIsDisabled(false);

        VButtons.Test.SetContent("Повернути", true);

        PushUpdates();
    }

    /// <summary>
    /// Sets the disabled state of the buttons and updates the validator state when a bill is being returned.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ValidatorOnReturningBill(object? sender, EventArgs e)
    {
        // All buttons stay locked until the BillReturned event unlocks Test and ReInit.
        ReactiveValidator.SetState("Купюра буде повернена");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(true);

        VButtons.Stack.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Sets the disabled state of the buttons and updates the validator state when a bill is rejected.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data containing the rejected bill information.</param>
    private void ValidatorOnRejectingBill(object? sender, RejectingBillEventArgs e)
    {
        // Convert.ToByte followed by X2 formats the reject code as two hex digits; for example, a
        // code of 100 is shown as 0x64. A code above 255 makes Convert.ToByte throw an
        // OverflowException. The device itself supplies the description text.
        ReactiveValidator.SetState($"Купюра повертається. Код помилки: 0x{Convert.ToByte(e.ValidatorRejectCode):X2} ({_cashValidator.GetRejectCodeDescr(e.ValidatorRejectCode)})");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(true);

        VButtons.Stack.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Handles the event when a bill has been returned by the bill validator.
    /// Enables the test and ReInit buttons, disables the Stack button and updates the reactive validator state.
    /// </summary>
    private void ValidatorOnBillReturned(object? sender, EventArgs e)
    {
        // The escrow is empty again, so Test and ReInit are unlocked and Stack is locked.
        ReactiveValidator.SetState("Купюра повернена");

        VButtons.Test.SetIsDisabled(false);

        VButtons.ReInit.SetIsDisabled(false);

        VButtons.Stack.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Handles the event when a bill is being held by the validator.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ValidatorOnHoldingBill(object? sender, EventArgs e)
    {
        // Stack is not touched here, so it keeps the state set by the escrow handler.
        ReactiveValidator.SetState("Купюра затримана на 10 секунд");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Handles the event when a cheat attempt is detected by the validator.
    /// </summary>
    private void ValidatorOnCheated(object? sender, EventArgs e)
    {
        // Test and ReInit are locked.
        ReactiveValidator.SetState("Спроба шахрайства");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Sets the test mode and updates the UI when the validator is disabled.
    /// </summary>
    private void ValidatorOnDisabled(object? sender, EventArgs e)
    {
        // A disabled device counts as working; Test gets its original label back, so the next
        // press enables the device through the Disabled branch of the test handler.
        ReactiveValidator.SetState("Робочий (ОК)");

        VButtons.Test.SetIsDisabled(false);

        VButtons.ReInit.SetIsDisabled(false);

        VButtons.Test.SetContent("Тест", false);

        PushUpdates();
    }

    /// <summary>
    /// Sets the pause state and updates the UI when the validator is paused.
    /// </summary>
    private void ValidatorOnPause(object? sender, EventArgs e)
    {
        // ReInit stays available so the technician can reopen the device while it is paused.
        ReactiveValidator.SetState("Пауза в работі");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(false);

        PushUpdates();
    }

    /// <summary>
    /// Handles the failure event of the cash validator.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data containing information about the failure.</param>
    private void ValidatorOnFailure(object? sender, FailureEventArgs e)
    {
        // The failure code is formatted the same way as reject codes: two hex digits, with values
        // above 255 making Convert.ToByte throw.
        ReactiveValidator.SetState($"Помилка пристрою. Код помилки: 0x{Convert.ToByte(e.ValidatorFailureCode):X2} ({_cashValidator.GetFailureCodeDescr(e.ValidatorFailureCode)})");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(false);

        PushUpdates();
    }

    /// <summary>
    /// Handles the event when the cassette is removed from the bill validator.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ValidatorOnCassetteRemoved(object? sender, EventArgs e)
    {
        // Test and ReInit both stay locked until the device reports another state.
        ReactiveValidator.SetState("Стекер знятий");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Handles the event when the bill validator cassette is full.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ValidatorOnCassetteFull(object? sender, EventArgs e)
    {
        // Test and ReInit both stay locked, as for a removed cassette.
        ReactiveValidator.SetState("Стекер заповнений");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(true);

        PushUpdates();
    }

    /// <summary>
    /// Handles the event when the cash validator is busy.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event data.</param>
    private void ValidatorOnBusy(object? sender, BusyEventArgs e)
    {
        // Shows the value carried by the event; ReInit stays available.
        ReactiveValidator.SetState($"Пристрій заблоковано на {e.MilliSec / 1000.0} секунд");

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(false);

        PushUpdates();
    }

    /// <summary>
    /// Handles the event when a bill is jammed in the cash validator.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ValidatorOnBillJammed(object? sender, BillJammedEventArgs e)
    {
        // Both flags are checked separately. When both are true, the cassette text is written last
        // and replaces the validator text. When neither is true, the status text is left as it
        // was, but the buttons are still updated.
        if (e.InValidator)
        {
            ReactiveValidator.SetState("Купюра зажувана в механізмі купюроприймача");
        }

        if (e.InCassette)
        {
            ReactiveValidator.SetState("Купюра зажувана в стекері");
        }

        VButtons.Test.SetIsDisabled(true);

        VButtons.ReInit.SetIsDisabled(false);

        PushUpdates();
    }

    /// <summary>
    /// Attached and detached with the other handlers but performs no action.
    /// </summary>
    private void ValidatorOnSmartEmptying(object? sender, DispensingBillEventArgs e)
    { }

    private void ValidatorOnSmartEmptied(object? sender, DispensingBillEventArgs e)
    { }

    /// <summary>
    /// Handles the click event for the "Find BillValidator" button.
    /// </summary>
    public async Task OnFindBillValidatorButtonClick()
    {
        try
        {
            // Search is disabled silently for the whole operation, and the finally re-enables it
            // even if initialization throws.
            VButtons.Search.SetIsDisabled(isDisabled: true, isSilent: true);

            var validator = ReactiveValidator;

            // Two paths. With no device, or a device in an unknown state, initialization starts
            // directly. Otherwise the running device is first closed, given a pause, and detached
            // before being reinitialized.
            if (_cashValidator == null || _cashValidator.CurrentState == ValidatorState.Unknown)
            {
                _logger.LogInformation("Купюроприймач не знайдено, починаємо пошук...");

                validator.SearchSate();

                await _paymentsReceiver.InitializeValidator();
            }
            else
            {
                _logger.LogInformation("Купюроприймач вже використовується, гасимо його...");

                // Runs against the instance the payments receiver still holds, before it is closed
                // and before InitializeValidator can replace it.
                UninitValidator();

                try
                {
                    // A close failure is logged, and reinitialization still goes ahead.
                    _cashValidator.Close();
                    await Task.Delay(1000); // Delay for turning off the validator (this is necessary)
                }
                catch (Exception e)
                {
                    _logger.LogError("Щось пішло не так...", e);
                }

                // initializing the validator status
                validator.SearchSate();

                await _paymentsReceiver.InitializeValidator();
            }

            // Rebinds the reactive model to whatever instance the receiver now holds, then
            // refreshes its values from that instance.
            validator.Validator = _cashValidator;

            validator.UpdateValues();

            // Subscribes to the new instance and replays its current state into the buttons.
            InitValidator();
        }
        finally
        {
            VButtons.Search.SetIsDisabled(isDisabled: false, isSilent: true);
        }
    }

    /// <summary>
    /// Handles the click event of the test bill validator button.
    /// </summary>
    public async Task OnTestBillValidatorButtonClick()
    {
        // The Test button is a toggle driven by the device state. From Disabled it enables the
        // device and shows Stack. From EscrowBill it returns the bill. From Idling it disables the
        // device and hides Stack. In any other state the click does nothing. Trace: Disabled,
        // click, device enabled, Idling event relabels Test; insert a bill, EscrowBill event;
        // click, ReturnBill, BillReturned event.
        if (_cashValidator is { IsOpen: true })
        {
            switch (_cashValidator.CurrentState)
            {
                case ValidatorState.Disabled: // Test
                    try
                    {
                        _cashValidator.Enable();

                        VButtons.Stack.SetIsVisible(true, true);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex.Message);
                    }

                    break;

                case ValidatorState.EscrowBill: // Stop
                    try
                    {
                        _cashValidator.ReturnBill();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex.Message);
                    }

                    break;

                case ValidatorState.Idling:
                    try
                    {
                        _cashValidator.Disable();

                        VButtons.Stack.SetIsVisible(false, true);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex.Message);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Handles the click event of the reinitialize bill validator button.
    /// </summary>
    public async Task OnReinitBillValidatorButtonClick()
    {
        try
        {
            // The same instance is closed and reopened, so the event subscriptions stay in place
            // and the following state events update the buttons. When no validator exists, the
            // null access lands in the catch and is only logged.
            _cashValidator.Close();

            _cashValidator.Open();
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }
    }

    /// <summary>
    /// Handles the click event of the stack bill button.
    /// </summary>
    public Task OnStackBillValidatorButtonClick()
    {
        // Called before the confirmation dialog opens; each of the three callbacks below ends the
        // hold by either stacking or returning the bill.
        _paymentsReceiver.HoldBillInfinite();

        // The dialog has a 7-second timeout. Yes stacks the bill, while No or a timeout returns it
        // to the customer.
        _popupContext.ShowMessageBoxDialogWindow(title: "Бажаєте вкласти банкноту в стекер?", timeout: Timeouts.Timeout7s, sound: true, showCancelButton: true, onYesClick: () =>
        {
            _logger.LogInformation("Вкладаємо банкноту з сервісного меню.");

            try
            {
                _cashValidator.StackBill();
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
            }

            // Stack is locked after a confirmed stack so the same bill cannot be stacked twice
            // from the page.
            VButtons.Stack.SetIsDisabled(isDisabled: true, isSilent: true);
        }, onNoClick: () =>
        {
            _logger.LogInformation("Користувач Відмінив вкладання банкноти в стекер, банкнота буде повернтуа.");

            _cashValidator.ReturnBill();
        }, onTimeout: () =>
        {
            _logger.LogInformation("Користувач не підтвердив вкладання банкноти в стекер, банкнота буде повернтуа.");

            _cashValidator.ReturnBill();
        });

        // Returns as soon as the dialog is shown; the stack or return happens later in a callback.
        return Task.CompletedTask;
    }

    #endregion

    #region Initializes the on printers

    /// <summary>
    /// Initializes the printers.
    /// </summary>
    private void InitPrinters()
    {
        // Rebuilt whenever the receiver replaces its printer collection. DistinctUntilChanged
        // drops re-emissions of the same collection, TakeUntil(Destroyed) ends the stream with the
        // page, and each emitted collection is mapped into a fresh DTO list.
        PrinterDevices = _paymentsReceiver
                         // Observe the collection in PaymentsReceiver.
                         .Observe()
                         // Whenever the printers collection in PaymentsReceiver is replaced, switch to observing
                         // the new collection.
                         .SelectMany(x => x.Printers.AsEnumerable().Observe())
                         .DistinctUntilChanged()
                         .TakeUntil(Destroyed)
                         .Select(CreatePrinterDeviceDtos)
                         .ToReactiveProperty();

        // Watches the test and reinit buttons inside the current DTO list. A change marks
        // PrinterDevices as changed and pushes it, because a change inside a DTO does not change
        // the PrinterDevices reference itself.
        PrinterDevices
            // Listen for changes of the buttons of each printer device.
            .Observe()
            .Select(devices => (devices.Value as IEnumerable<PrinterDeviceDto>)
                .Select(device => Observable.CombineLatest(device.TestButton.Observe(), device.ReInitBillButton.Observe()))
                .Merge())
            .Switch()
            .DistinctUntilChanged()
            .TakeUntil(Destroyed)
            .Subscribe(_ =>
            {
                Changed(nameof(PrinterDevices));

                PushUpdates();
            });

        // Wrapped as a reactive property that lives until the page is destroyed.
        SearchPrinterBtn = new ButtonProps()
            .Observe()
            .DistinctUntilChanged()
            .TakeUntil(Destroyed)
            .ToReactiveProperty();

        // Mirrors the receiver's CanSearchPrinter flag into the button; for example, a false flag
        // disables Search. Changed names the property so the following PushUpdates includes it.
        _paymentsReceiver
            .Observe()
            .Select(x => x.CanSearchPrinter)
            .DistinctUntilChanged()
            .TakeUntil(Destroyed)
            .Subscribe(a =>
            {
                SearchPrinterBtn.SetIsDisabled(!a);

                Changed(nameof(SearchPrinterBtn));

                PushUpdates();
            });

        ClearPrinterQueueBtn = new ButtonProps()
            .Observe()
            .DistinctUntilChanged()
            .TakeUntil(Destroyed)
            .ToReactiveProperty();

        // Any change emitted by the receiver re-pushes the clear-queue button, ending when the
        // page is destroyed.
        _paymentsReceiver.Observe()
                         .DistinctUntilChanged()
                         .TakeUntil(Destroyed)
                         .Subscribe(_ =>
                         {
                             Changed(nameof(ClearPrinterQueueBtn));

                             PushUpdates();
                         });
    }

    /// <summary>
    /// The click handlers look up a printer and its DTO by the same index, so the mapping is
    /// expected to keep the printer order.
    /// </summary>
    private IEnumerable<PrinterDeviceDto> CreatePrinterDeviceDtos(IEnumerable<IPrinter> printers) => _mapper.Map<IEnumerable<IPrinter>, IEnumerable<PrinterDeviceDto>>(printers);

    /// <summary>
    /// Handles the TestPrintClick event.
    /// </summary>
    /// <param name="index">The index of the printer device.</param>
    public async Task OnTestPrintClick(int index)
    {
        // A zero timeout makes WaitAsync return false at once when another test print holds the
        // semaphore, instead of waiting.
        var acquired = await _semaphoreTestPrintCommand.WaitAsync(0);  // Attempt to enter without blocking

        if (!acquired)
        {
            _logger.LogInformation("Не вдалося отримати блокування.");

            return;
        }

        try
        {
            // ElementAtOrDefault yields null for an out-of-range index, for example index 3 with
            // two printers. Returns inside the try still pass through the finally, which releases
            // the semaphore.
            var printer = _paymentsReceiver?.Printers?.ElementAtOrDefault(index);

            if (printer == null)
                return;

            // Prints only on a printer reported as Online.
            if (printer.PrinterState != PrinterState.Online)
            {
                _logger.LogInformation("Тестовий друк неможливий, принтер не в мережі.");

                return;
            }

            _logger.LogInformation("Розпочато тестовий друк.");

            // The DTO may have been replaced by a remap, so every step is null-conditional.
            PrinterDevicesValue?.ElementAtOrDefault(index)?.TestButton?.SetIsDisabled(true);

            printer.PrintText(Environment.NewLine);

            // The test page prints Latin and Cyrillic letters in both cases, the digits, a
            // separator line and one long sentence, so line wrapping and the paper margins can be
            // checked.
            printer.PrintText("ABCDEFGHIJ\r\nKLMNOPQRST\r\nUVWXYZ\r\n\r\nabcdefghij\r\nklmnopqrst\r\nuvwxyz\r\n\r\n1234567890\r\n\r\nАБВГДЕЄЖЗИ\r\nІЇЙКЛМНОПР\r\nСТУФХЦЧШЩЮ\r\nЯЬ\r\n\r\nабвгдеєжзи\r\nіїйклмнопр\r\nстуфхцчшщю\r\nяь\r\n\r\n================================================\r\nЦе дуже довгий рядок тексту, створений спеціально для тестування переносу тексту на термопринтері, щоб побачити, чи коректно працює перенос рядків та чи немає проблем з відступами від країв паперу. Будь ласка, перевірте, чи текст друкується правильно по всій ширині.\r\n");

            printer.FullCuttingPaper();

            // The pause keeps the button disabled and the semaphore held for a second after the
            // cut.
            await Task.Delay(1000);

            _logger.LogInformation("Завершено тестовий друк.");
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }
        finally
        {
            // Runs on every exit path, including the early returns, so the button and the
            // semaphore are always restored after a successful acquire.
            PrinterDevicesValue?.ElementAtOrDefault(index)?.TestButton?.SetIsDisabled(false);

            _semaphoreTestPrintCommand.Release();
        }
    }

    /// <summary>
    /// Handles the test barcode print click event.
    /// </summary>
    /// <param name="index">The index of the printer device.</param>
    public async Task OnTestPrintBarcodesClick(int index)
    {
        // The printer is looked up before the semaphore, so a missing printer returns without
        // taking it.
        if (_paymentsReceiver?.Printers?.ElementAtOrDefault(index) is not { } printer)
            return;

        _logger.LogInformation("Monitor.TryEnter(LockTestCommand)");

        var acquired = await _semaphoreTestPrintCommand.WaitAsync(0);  // Attempt to enter without blocking

        if (!acquired)
        {
            _logger.LogInformation("Не вдалося отримати блокування.");

            return;
        }

        try
        {
            if (printer.PrinterState != PrinterState.Online)
            {
                // The printer's current state is logged when it is not Online.
                _logger.LogInformation("Тестовий друк неможливий, стан принтеру {0}", printer.PrinterState);

                return;
            }

            _logger.LogInformation("Розпочато тестовий друк баркодів.");

            PrinterDevicesValue?.ElementAtOrDefault(index)?.TestButton?.SetIsDisabled(true);

            printer.PrintText(Environment.NewLine);

            printer.PrintText($"Test barcode: 12345678");

            printer.PrintText(Environment.NewLine);

            // Prints a fixed barcode, then a text label and a QR code, with line breaks between
            // them, and finishes with a paper cut.
            printer.PrintBarcode($"12345678");

            printer.PrintText(Environment.NewLine);

            printer.PrintText($"Test QR code: https://www.company.example");

            printer.PrintText(Environment.NewLine);

            printer.PrintQrCode($"https://www.company.example");

            printer.PrintText(Environment.NewLine);

            printer.FullCuttingPaper();

            await Task.Delay(1000);

            _logger.LogInformation("Завершено тестовий друк баркодів.");
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }
        finally
        {
            // Re-enables the test button and releases the semaphore on every exit path after a
            // successful acquire.
            PrinterDevicesValue?.ElementAtOrDefault(index)?.TestButton?.SetIsDisabled(false);

            _logger.LogInformation("Monitor.Exit(LockTestCommand)");

            _semaphoreTestPrintCommand.Release();
        }
    }

    /// <summary>
    /// Handles the click event for re-initializing a printer.
    /// </summary>
    /// <param name="index">The index of the printer.</param>
    public async Task OnReinitPrinterClick(int index)
    {
        if (_paymentsReceiver?.Printers?.ElementAtOrDefault(index) is not { } printer)
            return;

        try
        {
            // The DTO's ReInitBillButton is locked for the duration of the Close, Open, Init
            // sequence and unlocked in the finally.
            PrinterDevicesValue?.ElementAtOrDefault(index)?.ReInitBillButton?.SetIsDisabled(true);

            // The order matters: Close, then Open, then Init; a failure at any step is logged and
            // stops the sequence.
            printer.Close();

            printer.Open();

            printer.Init();
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }
        finally
        {
            PrinterDevicesValue?.ElementAtOrDefault(index)?.ReInitBillButton?.SetIsDisabled(false);
        }
    }

    /// <summary>
    /// Handles the click event for the search printer button.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    public Task OnSearchPrinterClick()
    {
        // A false flag means a search is already in progress, so the click is ignored.
        if (_paymentsReceiver.CanSearchPrinter == false)
        {
            return Task.CompletedTask;
        }

        // The false/true pair around SearchPrinters is what the subscription in InitPrinters turns
        // into the Search button's disabled state.
        _paymentsReceiver.CanSearchPrinter = false;

        _paymentsReceiver.SearchPrinters();

        _paymentsReceiver.CanSearchPrinter = true;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the click event for the clear printer queue button.
    /// </summary>
    /// <returns>A task representing the clear printer queue.</returns>
    public Task OnClearPrinterQueueClick()
    {
        ClearPrinterQueueBtn.SetIsDisabled(true);

        ClearPrinterQueueBtn.SetIsDisabled(false);

        return Task.CompletedTask;
    }

    #endregion

    #region Handles the click button events 

    /// <summary>
    /// Handles the click event for the pass test button.
    /// </summary>
    public Task OnPassTestClick()
    {
        // Opens the text pop-up keyboard with no target and the given limit.
        _popUpKeyboardsContext.ShowPopUpKeyboard(KeyboardType.Text, null, null, 100_000);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the click event for the Carry Out Maintenance button.
    /// </summary>
    public async Task OnCarryOutMaintenanceClick()
    {
        // The dialog is shown without waiting for an answer; logging and the event-log request
        // below run straight away.
        _popupContext.ShowMessageBoxDialogWindow(title: "Тестове спливаюче вікно",
            Timeouts.Timeout100s,
            sound: false,
            showCancelButton: false, onYesClick: () =>
            {
                _popupContext.ShowMessageBox("Клік - ТАК", Timeouts.Timeout10s);
            }, onNoClick: () =>
            {
                _popupContext.ShowMessageBox("Клік - НІ", Timeouts.Timeout10s, true);
            },
            onTimeout: null);

        var message = $"Проведений технічний огляд. Користувач: {UserLogin} ({UserId})";

        _logger.LogInformation(message);

        // Records a technical-inspection entry with the kiosk as its source through the mediator.
        await _mediator.Send(new AddEventLog(EventSource.Kiosk, EventCode.TechnicalInspection, message));
    }

    /// <summary>
    /// Handles the click event for the application restart button.
    /// </summary>
    public Task OnRebootDispatcherClick()
    {
        // Delegates the application restart to ApplicationController.
        ApplicationController.Restart();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the click event for the OS restart button.
    /// </summary>
    public Task OnRebootOSClick()
    {
        // Delegates the operating system restart to ApplicationController.
        ApplicationController.RestartOS();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Executes the run server commands click event.
    /// </summary>
    public Task OnRunServerCommandsClick()
    {
        // Null-conditional, so the click does nothing when no remote controller was provided.
        _remoteController?.ForceCommandFetch();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the event to synchronize the system time with the NTP server.
    /// </summary>
    public Task OnSynchronizeTimeWithNTPServerClick()
    {
        _logger.LogInformation("Синхронізація часового поясу...");

        // The time zone is synchronized first, then UTC time is fetched from the network.
        SystemTime.SyncTimeZone();

        _logger.LogInformation("Отримання часу з NTP серверу...");

        var utcTime = SystemTime.GetUtcNetworkTime();

        // The clock is set only when a time was received; a missing value or a failed
        // SetSystemTime both lead to the failure message. Both messages show the local time as it
        // stands after the attempt.
        if (utcTime.HasValue && SystemTime.SetSystemTime((DateTime)utcTime))
        {
            _logger.LogInformation($"Час успішно встановлено. {DateTime.Now:dd.MM.yyyy HH:mm:ss}");

            _popupContext.ShowMessageBox($"Час успішно встановлено.{Environment.NewLine}{DateTime.Now:dd.MM.yyyy HH:mm:ss}", Timeouts.Timeout10s);
        }
        else
        {
            _popupContext.ShowMessageBox($"Невдалося встановити час.{Environment.NewLine}{DateTime.Now:dd.MM.yyyy HH:mm:ss}", Timeouts.Timeout10s, true);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the event when the user clicks on the "Close Software and Go to OS" button.
    /// </summary>
    public Task OnCloseSoftwareAndGoToOSClick()
    {
        return Task.CompletedTask;
    }

    public async Task OnSendStandardCommandsClick()
    {
        try
        {
            // With no connection, a message is shown and nothing is sent.
            if (!_networkDeviceManager.IsConnected)
            {
                _popupContext.ShowMessageBox("Не вдалося відправти базові команди на термінал.\nВідсутній зв'язок.", Timeouts.Timeout10s, true);

                return;
            }

            var args = new SendGenKioskCommandsArgs();

            #region UserId

            // The explicit cast reads the current user id; for example, 0 is sent as null and 17
            // is sent as 17.
            var userId = (int)UserId;

            args.UserId = userId != 0 ? userId : null;

            #endregion

            args.Command = new List<KioskCommandArgs>();

            // The command list is read through the mediator as a comma-separated string, with a
            // fixed comma-separated list given as the request's second argument.
            var commandsString = await _mediator.Send(new GetKioskProperty(KioskPropertyKeys.CommandOnClearLogs, "4,12,36,6"));
            var commands = commandsString.GetList();

            foreach (var command in commands)
            {
                // Items that do not parse as integers are skipped. For example, "4,x,6" sends ids
                // 4 and 6, but the confirmation message below lists all three raw items.
                if (int.TryParse(command, out var commandInt))
                {
                    args.Command.Add(new KioskCommandArgs
                    {
                        CommandId = commandInt
                    });
                }
            }

            // The request goes out only after all parsable ids have been collected.
            await _updatesApiClient.SendKioskCommand(args);

            _popupContext.ShowMessageBox($"Відправлені наступні команди на термінал: {string.Join(", ", commands.ToArray())}.", Timeouts.Timeout20s);
        }
        catch (Exception e)
        {
            // Any failure, from reading the property or from sending, is logged and reported to
            // the technician in a message.
            _logger.LogError(e, @"Не вдалося відправти базові команди на термінал " + e.Message);

            _popupContext.ShowMessageBox($"Не вдалося відправти базові команди на термінал.", Timeouts.Timeout10s, true);
        }
    }

    /// <summary>
    /// Handles the encashment button click event.
    /// </summary>
    public void OnEncashmentClick()
    {
        // The encashment, certificate, commands and network sub-pages are reached by router paths
        // under /service-menu.
        _router.Navigate("/service-menu/encashment");
    }

    /// <summary>
    /// Handles the certificate button click event.
    /// </summary>
    public void OnCertificateClick()
    {
        _router.Navigate("/service-menu/certificate");
    }

    /// <summary>
    /// Handles the commands button click event.
    /// </summary>
    public void OnCommandsClick()
    {
        _router.Navigate("/service-menu/commands");
    }

    /// <summary>
    /// Handles the network button click event.
    /// </summary>
    public void OnNetworkClick()
    {
        _router.Navigate("/service-menu/network");
    }

    #endregion

    /// <summary>
    /// Performs the actual disposal of the resources.
    /// </summary>
    protected override async Task OnDisposeAsync(CancellationToken token)
    {
        // Base disposal runs first. The validator is then detached, and only after that is the
        // payment receiver told the service menu is no longer active.
        await base.OnDisposeAsync(token);

        // Uninitialize the validator
        UninitValidator();

        // Undoes the flag set in the constructor.
        _paymentsReceiver.ServiceMenuActive = false;
    }
}
