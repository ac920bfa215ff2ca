/*
 * Common base for the server-command handlers. It resolves shared services from the container when
 * a handler is built. It offers SendCommandResult overloads that all end in a
 * SendCommandStatusSafeRequest sent through MediatR. It also has helpers that log traffic around a
 * command, reload language data and rewrite the scheduled shutdown entry. Overloads taking
 * isSuccess and message report those values and write them onto ExecutedSuccess. The rest report
 * the command's stored ExecutedSuccess (null counts as success) and ErrorMessage. A null command
 * or request sends nothing.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.Model;
using Galdelin.Kiosk.Utilities;
using Interfaces.Languages;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.SystemEvent;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public abstract class BaseCommandHandler
{
    /// <summary>
    /// IServiceProvider
    /// </summary>
    protected IServiceProvider ServiceProvider { get; init; }

    /// <summary>
    /// Logger
    /// </summary>
    protected ILogger<BaseCommandHandler> Logger { get; init; }

    /// <summary>
    /// Mediator
    /// </summary>
    protected IMediator Mediator { get; init; }

    /// <summary>
    /// AutoMapper
    /// </summary>
    protected AutoMapper.IMapper Mapper { get; init; }

    /// <summary>
    /// SettingsManager
    /// </summary>
    protected SettingsManager SettingsManager { get; init; }

    /// <summary>
    /// UpdatesApiClient
    /// </summary>
    protected IUpdatesApiClient UpdatesApiClient { get; init; }

    /// <summary>
    /// NetworkDeviceManager
    /// </summary>
    protected INetworkDeviceManager NetworkDeviceManager { get; init; }

    /// <summary>
    /// Мовний провайдер.
    /// </summary>
    protected ILanguageContext LanguageContext { get; init; }

    /// <summary>
    /// Поточні налаштування.
    /// </summary>
    protected Settings Settings => SettingsManager.Settings;

    /// <summary>
    /// Конструктор базового обробника команди
    /// </summary>
    /// <param name="serviceProvider"></param>
    /// <param name="logger"></param>
    protected BaseCommandHandler(
        IServiceProvider serviceProvider,
        ILogger<BaseCommandHandler> logger)
    {
        // ServiceProvider and Logger are taken as given; the other services are resolved here once
        // and kept for the handler's lifetime.
        ServiceProvider = serviceProvider!;
        Logger = logger!;
        Mediator = serviceProvider.GetRequiredService<IMediator>();
        // Mapper and LanguageContext use GetService, so each is null when not registered, while
        // the others throw at construction; ReloadLanguageDictionary allows for a null
        // LanguageContext.
        Mapper = serviceProvider.GetService<AutoMapper.IMapper>()!;
        SettingsManager = serviceProvider.GetRequiredService<SettingsManager>();
        UpdatesApiClient = serviceProvider.GetRequiredService<IUpdatesApiClient>()!;
        NetworkDeviceManager = serviceProvider.GetRequiredService<INetworkDeviceManager>()!;
        LanguageContext = serviceProvider.GetService<ILanguageContext>()!;
    }

	/// <summary>
	/// Надіслати результат виконання команди.
	/// </summary>
	/// <param name="kioskCommand">Команда.</param>
	/// <param name="overrideCertificate">Перевизначений сертифікат.</param>
	/// <param name="isSuccess">Успішно виконана.</param>
	/// <param name="message">Повідомлення.</param>
	/// <param name="token">Токен скасування.</param>
	/// <returns></returns>
	protected virtual async Task SendCommandResult(KioskCommand? kioskCommand, X509Certificate2? overrideCertificate,
        bool isSuccess = true, string? message = null, CancellationToken token = default)
    {
        if (kioskCommand == null)
        {
            return;
        }

        // The given flag is written onto the command before sending, so later reads of
        // ExecutedSuccess match what was reported.
        kioskCommand.ExecutedSuccess = isSuccess;
        await Mediator.Send(
            new SendCommandStatusSafeRequest(kioskCommand, isSuccess, message, overrideCertificate),
            token);
    }

    /// <summary>
    /// Надіслати результат виконання команди.
    /// </summary>
    /// <param name="kioskCommand">Команда.</param>
    /// <param name="isSuccess">Успішно виконана.</param>
    /// <param name="message">Повідомлення.</param>
    /// <param name="token">Токен скасування.</param>
    /// <returns></returns>
    protected virtual Task SendCommandResult(KioskCommand kioskCommand,
        bool isSuccess = true, string? message = null, CancellationToken token = default)
    {
        // Forwards with no certificate override to the explicit-status overload above.
        return SendCommandResult(kioskCommand, null, isSuccess, message, token);
    }

    /// <summary>
    /// Надіслати результат виконання команди безпечно.
    /// </summary>
    /// <param name="kioskCommand">Команда.</param>
    /// <param name="overrideCertificate">Перевизначений сертифікат.</param>
    /// <param name="token">Токен скасування.</param>
    /// <returns></returns>
    protected virtual async Task SendCommandResultSafe(KioskCommand? kioskCommand, X509Certificate2? overrideCertificate = null, CancellationToken token = default)
    {
        // Any failure to report, including cancellation, is logged and swallowed, so a reporting
        // error cannot fail the caller.
        try
        {
            // Resolves to the overload that reports the command's stored status.
            await SendCommandResult(kioskCommand, overrideCertificate, token);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Надіслати результат виконання команди.
    /// </summary>
    /// <param name="kioskCommand">Команда.</param>
    /// <param name="overrideCertificate">Перевизначений сертифікат.</param>
    /// <param name="token">Токен скасування.</param>
    /// <returns></returns>
    protected virtual async Task SendCommandResult(KioskCommand? kioskCommand, X509Certificate2? overrideCertificate = null, CancellationToken token = default)
    {
        if (kioskCommand == null)
        {
            return;
        }

        // A handler that never set ExecutedSuccess therefore reports success, with whatever
        // ErrorMessage holds.
        await Mediator.Send(
            new SendCommandStatusSafeRequest(kioskCommand, kioskCommand.ExecutedSuccess ?? true, kioskCommand.ErrorMessage, overrideCertificate),
            token);
    }

    /// <summary>
    /// Надіслати результат виконання команди.
    /// </summary>
    /// <param name="kioskCommand">Команда.</param>
    /// <param name="token">Токен скасування.</param>
    /// <returns></returns>
    protected virtual Task SendCommandResult(KioskCommand kioskCommand,
        CancellationToken token = default)
    {
        // Passes a null certificate; a token cannot bind to isSuccess, so this resolves to the
        // stored-status overload.
        return SendCommandResult(kioskCommand, null, token);
    }

    /// <summary>
    /// Надіслати результат виконання команди.
    /// </summary>
    /// <param name="request">Запит.</param>
    /// <param name="overrideCertificate">Перевизначений сертифікат.</param>
    /// <param name="token">Токен скасування.</param>
    /// <returns></returns>
    protected virtual async Task SendCommandResult(BaseRequest request,
        X509Certificate2? overrideCertificate,
        CancellationToken token = default)
    {
        // A null request is ignored; a non-null one reports its Command's stored status.
        if (request != null)
            await SendCommandResult(request.Command, overrideCertificate, token);
    }

    /// <summary>
    /// Надіслати результат виконання команди.
    /// </summary>
    /// <param name="request">Запит.</param>
    /// <param name="token">Токен скасування.</param>
    /// <returns></returns>
    protected virtual Task SendCommandResult(BaseRequest request, CancellationToken token = default)
    {
        // Here null binds to the certificate overload, not the isSuccess one, so the stored status
        // is reported.
        return SendCommandResult(request, null, token);
    }

    /// <summary>
    /// Надіслати результат виконання команди.
    /// </summary>
    /// <param name="request">Запит.</param>
    /// <param name="isSuccess">Успішно виконано.</param>
    /// <param name="message">Повідомлення.</param>
    /// <param name="token">Токен скасування.</param>
    /// <returns></returns>
    protected virtual async Task SendCommandResult(BaseRequest request,
        bool isSuccess = true, string? message = null, CancellationToken token = default)
    {
        // The null-conditional access lets a null request reach the explicit-status path, which
        // then sends nothing for the null command.
        await SendCommandResult(request?.Command, isSuccess, message, token);
    }

    /// <summary>
    /// Перезавантажити словник мов у кеші і чистий мовний кеш.
    /// </summary>
    protected void ReloadLanguageDictionary()
    {
        // The cache is cleared before the reload; both calls are skipped when no ILanguageContext
        // is registered.
        LanguageContext?.ClearCache();
        LanguageContext?.Reload();
    }

    /// <summary>
    /// Лог початку команди.
    /// </summary>
    /// <param name="message">Повідомлення.</param>
    /// <returns></returns>
    protected void LogStartCommand(string message)
    {
        // Appends the current interface traffic usage; paired with LogEndCommand, it shows how
        // much traffic a command used.
        Logger.LogInformation($"{message} Об'єм трафіку до початку операції: {NetworkDeviceManager.CurrentInterfaceTrafficUsage}");
    }

    /// <summary>
    /// Лог завершення команди.
    /// </summary>
    /// <param name="message">Повідомлення.</param>
    /// <returns></returns>
    protected void LogEndCommand(string message)
    {
        Logger.LogInformation($"{message} Об'єм трафіку після завершення операції: {NetworkDeviceManager.CurrentInterfaceTrafficUsage}");
    }

    /// <summary>
    /// Лог завершення команди.
    /// </summary>
    /// <param name="message">Повідомлення.</param>
    /// <param name="param">Параметр.</param>
    /// <returns></returns>
    protected void LogEndCommand(string message, params object[] param)
    {
        // message is a composite format string: placeholders such as {0} are filled from param,
        // and a placeholder with no matching argument throws FormatException.
        Logger.LogInformation($"{string.Format(message, param)} Об'єм трафіку після завершення операції: {NetworkDeviceManager.CurrentInterfaceTrafficUsage}");
    }

    /// <summary>
    /// Оновити налаштування події «Вимкнути пристрій».
    /// </summary>
    /// <param name="terminalActivity">Клас.<see cref="TerminalActivity"/>.</param>
    /// <param name="message"></param>
    protected void UpdateShutDownSettings(TerminalActivity? terminalActivity, out string message)
    {
        // message is non-null only when the schedule has no shutdown entry; it stays null on
        // success, when no activity is given, and when the index is not found.
        message = null;
        if (terminalActivity == null)
        {
            return;
        }

        var settings = SettingsManager.Settings.SystemTaskSettings.Settings;
        // A null or empty task list, or one without a ShutDown entry, leaves settings unchanged
        // and returns a warning.
        if (settings is not { Length: > 0 } || settings.All(x => x.EventType != SystemEventType.ShutDown))
        {
            message = "Графік активності терміналу не оновлено. Причина: Графік активності не знайдено.";
            Logger.LogWarning(message);
            return;
        }

        // SingleOrDefault throws InvalidOperationException when more than one ShutDown entry
        // exists.
        var activity = settings.SingleOrDefault(x => x.EventType == SystemEventType.ShutDown);

        // The position is needed because the entry is replaced by a new object, not edited in
        // place.
        var index = Array.IndexOf(settings, activity);
        if (index < 0)
        {
            return;
        }

        // Each field takes the server value when it is given and otherwise keeps the current one.
        // Times arrive as TimeSpan and are stored as total minutes, so 22:30 becomes 1350. Because
        // ?? binds tighter than ?:, the server's ShutDownEnabled, or else the current flag,
        // chooses between an interval start and a manual start. Only these five values are set on
        // the new entry.
        var append = new SystemTaskSetting()
        {
            EventStartType = terminalActivity.ShutDownEnabled ?? activity.ExecutedInSpecifiedTimeInterval
                ? SystemEventStartType.ExecuteInSpecifiedTimeInterval
                : SystemEventStartType.Manual,
            EventType = SystemEventType.ShutDown,
            BeginTime = terminalActivity.ShutDownEventTime?.TotalMinutes ?? activity.BeginTime,
            EndTime = terminalActivity.ShutDownEventEndTime?.TotalMinutes ?? activity.EndTime,
            IsEnabled = terminalActivity.ShutDownEventEnabled ?? activity.IsEnabled,
            ExecutedInSpecifiedTimeInterval = terminalActivity.ShutDownEnabled ?? activity.ExecutedInSpecifiedTimeInterval,
        };

        // Writes into the live settings array, so readers of SettingsManager.Settings see the new
        // entry before it is saved.
        SettingsManager.Settings.SystemTaskSettings.Settings[index] = append;
        // Save runs under a lock on the SettingsManager instance, so it does not overlap other
        // saves that lock the same object.
        lock (SettingsManager)
        {
            SettingsManager.Save();
        }
    }
}
