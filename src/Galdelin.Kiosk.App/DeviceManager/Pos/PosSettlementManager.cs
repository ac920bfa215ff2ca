/*
 * Runs card terminal settlements, both on request through Settlement and from a self-rescheduling
 * one-shot timer. Every outcome is written as an event log entry and decides the next run. After
 * success the next run comes at the earlier of the configured period or the daily auto-settlement
 * time; after failure it comes in ten minutes. When the timer fires, RegularSettlement reads the
 * last good and bad settlement events to decide whether to settle now. If payments are busy it
 * waits five minutes, and otherwise it reschedules. ForceSettlement overrides both the schedule
 * and the enable setting until a settlement succeeds.
 */
using MediatR;
using Garvifen.BusinessObjects.Enums;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.Extensions.Hosting;
using Garvifen.BusinessObjects.PR;
using Interfaces.PosTerminal;
using Interfaces.Device;
using Interfaces.PosTerminal.Models;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Utilities.Common.DI;
using System.Threading;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Interfaces;

namespace DeviceManager.Pos;

public class PosSettlementManager(
    ILogger<IPosTerminal> logger,
    IMediator mediator,
    SettingsManager _settingsManager,
    IDeviceSearchManager<IPosTerminal> _posTerminal,
    IPaymentsReceiver _paymentsReceiver,
    IClienveldeNixsContext _clienveldeNixsContext)
    : DeviceManagerBase<IPosTerminal>(logger, mediator, _posTerminal), IPosSettlementManager, IInitializable, IHostedService, IDisposable
{
    /// <summary>
    /// Timer and force flag are static, so every instance shares one pending run and one force
    /// request.
    /// </summary>
    private static Timer RegularSettlementTimer;
    private static readonly object TimerLock = new();
    private static volatile bool _forceSettlement;
    /// <summary>
    /// Pos not implemented for current device, dummy return
    /// </summary>
    protected const bool NotImplemented = true;

    /// <summary>
    /// Set after any settlement that was not both sent and successful, which makes the next timer
    /// run settle regardless of the time window.
    /// </summary>
    private bool _retrySettlement;

    /// <summary>
    /// Holds settlement back while the payments receiver awaits approval or the current payment
    /// method is of the Coin24 type.
    /// </summary>
    private bool SettlementAllowed => _paymentsReceiver.State != PrState.AwaitingApproval && _clienveldeNixsContext.PaymentMethod.PayMethodType() != PaymentMethodTypes.Coin24.GetId();

    public bool IsInitialized { get; private set; }

    public InitializePriority InitPriority => InitializePriority.Medium;

    public bool Initialize(CancellationToken token = default)
    {
        return false;
    }

    public void Uninitialize(CancellationToken token = default)
    {
        IsInitialized = false;
    }

    /// <summary>
    /// Runs the device settlement through SendCommand, which closes a port it opened. The outcome
    /// text is "Failed to connect to the POS" when nothing was sent, "Ok" on success and
    /// "Settlement operation failed" otherwise. Every path ends in SettlementPerformed, which logs
    /// the event and plans the next run.
    /// </summary>
    public SettlementOperationResult Settlement(byte? merchantId)
    {
        EventCode result = EventCode.SettlementBad;

        bool sent = false;
        bool settlementResult = false;
        string binData = null;

        try
        {
            Logger.LogInformation("Performing Settlement..");

            SendCommand(() =>
            {
                settlementResult = DeviceManager.Device.Settlement(merchantId);

                result = settlementResult ? EventCode.SettlementOk : EventCode.SettlementBad;

                return settlementResult;
            }, out sent);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "{Message}", ex.Message);
            binData = ex.Message + ex?.ToString();
        }

        Logger.LogInformation("Performing Settlement Finished");

        if (!sent)
        {
            binData ??= "Failed to connect to the POS";
        }
        else
        {
            binData ??= settlementResult ? "Ok" : "Settlement operation failed";
        }

        return SettlementPerformed(sent, settlementResult, result, binData);
    }

    private void RegularSettlement()
    {
        // The timer callback waits synchronously on both mediator results.
        EventLog lastSuccessfulSettlement;
        EventLog lastFailedSettlement;
        try
        {
            lastSuccessfulSettlement = Mediator.Send(new GetLastEventLog(EventSource.SystemPOS, EventCode.SettlementOk)).Result;
            lastFailedSettlement = Mediator.Send(new GetLastEventLog(EventSource.SystemPOS, EventCode.SettlementBad)).Result;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to read settlement event log");
            PlanNextSettlement(TimeSpan.FromMinutes(10));
            return;
        }

        //первый успешный или неуспешный баланс
        if (lastSuccessfulSettlement is null && lastFailedSettlement is null)
        {
            // With no settlement history at all, a successful event is recorded without contacting
            // the terminal, giving later runs a baseline; this call also plans the next run by the
            // regular rule.
            SettlementPerformed(true, true, EventCode.SettlementOk, "initial settlement (fake). Перший баланс проведіть вручну, якщо потребується");
            return;
        }

        // With no successful settlement yet, this is DateTime.MinValue, so the elapsed-period
        // check below is met for any ordinary period.
        DateTime lastSuccessful = lastSuccessfulSettlement?.TimeOccured ?? default;

        int settlementPeriodMinutes = _settingsManager.Settings.DeviceSettings.AutoSettlementPeriodMinutes;
        DateTime autoSettlementTime = DateTime.Today + _settingsManager.Settings.DeviceSettings.AutoSettlementTime;


        // Settles when the period since the last success has passed, when now falls within 30
        // minutes after today's AutoSettlementTime, or when a retry or forced run is pending. For
        // example, with a period of 1440, last success yesterday at 09:00 and now 08:00, only 23
        // hours have passed, so only the window or the flags can trigger a run.
        if (DateTime.Now - lastSuccessful >= TimeSpan.FromMinutes(settlementPeriodMinutes) ||
            (DateTime.Now >= autoSettlementTime && DateTime.Now <= autoSettlementTime.AddMinutes(30) || _retrySettlement || _forceSettlement))// settlement time
        {
            if (SettlementAllowed)
            {
                Logger.LogInformation("Настав час робити звірку..");
                // Settlement's call to SettlementPerformed plans the next timer run, so this
                // branch schedules nothing itself.
                Settlement(null);
                //производит сверку, проверяет серийный номер поса.
                Task.Run(CheckDeviceSerial);
            }
            else
            {
                var retryPeriod = TimeSpan.FromMinutes(5);
                Logger.LogInformation($"Неможливо виконати звірку. модуль прийому платежів зайнятий. PaymentsReceiverState: {_paymentsReceiver.State}");
                Logger.LogInformation($"Наступна спроба виконати звірку через {retryPeriod}");
                // A busy receiver pushes the attempt five minutes out and leaves the retry and
                // force flags unchanged.
                PlanNextSettlement(retryPeriod);

            }
            return;
        }
        
        Logger.LogInformation($"Виконувати звірку не потрібно, оскільки не пройшло достатньо часу від зазначеного періоду.");
        Logger.LogInformation($"Остання успішна звірка ({lastSuccessful}). Пройшло часу ({DateTime.Now - lastSuccessful}). Період ({TimeSpan.FromMinutes(settlementPeriodMinutes)}).");
        // The next run is the shorter of the time left in the period and the time until the next
        // AutoSettlementTime. For example, 23 hours elapsed of 1440 minutes leaves 1 hour; with
        // auto time 03:00 and now 10:00 the wait is 17 hours; so the timer is set for 1 hour.
        var settlementPeriod = TimeSpan.FromMinutes(settlementPeriodMinutes) - (DateTime.Now - lastSuccessful);
        var regularSettlementPeriod = autoSettlementTime >= DateTime.Now ? autoSettlementTime - DateTime.Now : autoSettlementTime.AddDays(1) - DateTime.Now;
        var period = settlementPeriod <= regularSettlementPeriod ? settlementPeriod : regularSettlementPeriod;

        PlanNextSettlement(period);
    }
    
    /// <summary>
    /// Clears the force flag only on success, and sets the retry flag unless the run was both sent
    /// and successful. Success schedules by the regular rule, while anything else schedules ten
    /// minutes out. The returned result carries binData only on failure.
    /// </summary>
    private SettlementOperationResult SettlementPerformed(bool settlementSent, bool settlementResult, EventCode eventCode, string binData = null)
    {
        Mediator.Send(new AddEventLog(EventSource.SystemPOS, eventCode, binData)).RunSync();

        if (!settlementSent)
            Logger.LogInformation("Автоматична звірка не була відправлена, оскільки не вдалося з'єднатися з пристроєм");
        else if (!settlementResult)
            Logger.LogInformation("Автоматична звірка не була відправлена");

        if (settlementResult)
            _forceSettlement = false;
        _retrySettlement = settlementResult && settlementSent ? false : true;
        
        PlanNextSettlement(settlementSent && settlementResult ? null : TimeSpan.FromMinutes(10));
        return settlementResult ? new SettlementOperationResult() : new SettlementOperationResult(binData);
    }

    private void PlanNextSettlement(TimeSpan? period = null)
    {
        // With auto settlement disabled, only a pending forced settlement gets a timer. Otherwise
        // nothing is scheduled and any existing timer is left as it is.
        if (!_settingsManager.Settings.DeviceSettings.EnableAutoSettlement && !_forceSettlement)
        {
            Logger.LogInformation("Автоматична звірка вимкнена");
            return;
        }

        if (period is null)
        {
            var autoSettlementTime = DateTime.Today + _settingsManager.Settings.DeviceSettings.AutoSettlementTime;
            // If today's AutoSettlementTime has already passed, tomorrow's is used.
            var regularSettlementPeriod = autoSettlementTime < DateTime.Now ? autoSettlementTime.AddDays(1) - DateTime.Now : autoSettlementTime - DateTime.Now;
            var settlementPeriod = TimeSpan.FromMinutes(_settingsManager.Settings.DeviceSettings.AutoSettlementPeriodMinutes);
            period = settlementPeriod <= regularSettlementPeriod ? settlementPeriod : regularSettlementPeriod;
        }

        Logger.LogInformation($"Запуск завдання на автоматичну звірку через {period}");

        lock (TimerLock)
        {
            RegularSettlementTimer?.Dispose();
            // The previous timer is disposed first. A period of TimeSpan.Zero makes the new timer fire
            // once; each run schedules the next one itself.
            RegularSettlementTimer = new Timer(_ => RegularSettlement(), null, period.Value, TimeSpan.Zero);
        }
    }

    /// <summary>
    /// Resolves its own search manager in a using scope, opens it and runs CheckDevice. It runs on
    /// a background task, so errors are logged and not rethrown.
    /// </summary>
    private void CheckDeviceSerial()
    {
        using var manager = DependencyManager.Resolve<IDeviceSearchManager<IPosTerminal>>();
        try
        {
            if (manager.Open())
            {
                manager.CheckDevice();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("Не вдалося перевірити серійний номер POS.", ex);
        }
    }

    public void Dispose()
    {
        try
        {
            DeviceManager.Close();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Sets the shared force flag, which lets PlanNextSettlement schedule even with auto settlement
    /// disabled and makes the next run settle regardless of timing. That run is planned one minute
    /// out.
    /// </summary>
    public void ForceSettlement(string reason)
    {
        Logger.LogInformation($"ForceSettlement по причині: {reason}.");
        _forceSettlement = true;
        PlanNextSettlement(TimeSpan.FromMinutes(1));
    }

    /// <summary>
    /// Hosting calls these; both complete synchronously and ignore the cancellation token. Stopping
    /// the host also drops the pending settlement timer.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        Initialize();
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        lock (TimerLock)
        {
            RegularSettlementTimer?.Dispose();
            RegularSettlementTimer = null;
        }
        Uninitialize();
        return Task.CompletedTask;
    }
}
