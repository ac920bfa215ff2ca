/*
 * Handles remote terminal commands that arrive as MediatR requests. Each handler either fetches
 * data through UpdatesApiClient or reads the command's raw arguments, then stores the result
 * through mediator requests, a repository, the language context or the settings sections, and
 * finally reports the outcome for the command. All handlers use the Mediator, Mapper, Logger,
 * Settings, SettingsManager, UpdatesApiClient and ApplicationController members inherited from
 * BaseCommandHandler. The configuration and properties handlers end with a restart call, so they
 * send their status or result before that call. Language changes go through ILanguageContext, and
 * its resulting culture is checked afterwards.
 */
using AutoMapper;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Handlers.Requests.Devices;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Details;
using Galdelin.Kiosk.Data.Model.Encashments;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Details;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Modules.Downloaders;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Processing.Model;
using Galdelin.Kiosk.Processing.SendLog;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common;
using Galdelin.KioskConsts;
using Interfaces.Languages;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog.Events;
using SettingsConfig.Sections;
using System;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Kiosk.Processing.Mediator.Handlers;
using Galdelin.Kiosk.Common.Notifications;
using Garvifen.BusinessObjects.Bills;
using Galdelin.Kiosk.CommonExtentions;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Kiosk;
using System.Collections.Concurrent;
using Garvifen.BusinessObjects.Service;
using Gma.QrCodeNet.Encoding;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Newtonsoft.Json.Linq;

#pragma warning disable BL0005 // Component parameter should not be set outside of its component.

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

/// <summary>
/// Команда на обновление списка принимаемых купюр
/// </summary>
public class UpdateBillAcceptInfosHandler : BaseCommandHandler, 
    IRequestHandler<UpdateBillAcceptInfosRequest>
{
    public UpdateBillAcceptInfosHandler(IServiceProvider serviceProvider, ILogger<UpdateBillAcceptInfosHandler> logger)
        : base(serviceProvider, logger)
    {

    }

    /// <summary>
    /// Fetches the accepted banknote definitions from the server, maps them to data model objects
    /// and saves them through one mediator request, then reports success with a count message.
    /// There is no try block, so a failing fetch or save propagates and no status or result is
    /// sent.
    /// </summary>
    public async Task<Unit> Handle(UpdateBillAcceptInfosRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Обновление списка принимаемых купюр...");

        var response = await UpdatesApiClient.GetBillAcceptInfosAsync(cancellationToken);

        var billAcceptInfos = response;
        // Count() enumerates the response. With three definitions the message says 3 were
        // received, and the same text is sent with the status below.
        var message = $"Получено {billAcceptInfos.Count()} определений принимаемых купюр";

        Logger.LogInformation(message);

        Logger.LogInformation("Сохраняем список принимаемых купюр в БД");

        await Mediator.Send(new Galdelin.Kiosk.Data.Handlers.Requests.Payments.UpdateBillAcceptInfos(Mapper.Map<List<Galdelin.Kiosk.Data.Model.Payments.BillAcceptInfo>>(billAcceptInfos)), cancellationToken);

        Logger.LogInformation("Сохранение списка принимаемых купюр завершено");

        // The status is sent only when the request carries a command. The command result on the
        // next step is sent in either case.
        if (request.Command != null)
            await Mediator.Send(new SendCommandStatusSafeRequest(request.Command, true, message), cancellationToken);

        await SendCommandResult(request, cancellationToken);

        LogStartCommand("Обновление списка принимаемых купюр завершено.");

        return Unit.Value;
    }
}

/// <summary>
/// Команда на смену языка
/// </summary>
public class UpdateCultureHandler : BaseCommandHandler, IRequestHandler<UpdateCultureRequest>
{
    /// <summary>
    /// Supplies the stored default language, which decides whether a change is allowed.
    /// </summary>
    private readonly IKioskPropertyProvider _kioskPropertyProvider;
    /// <summary>
    /// Provides the registered cultures and performs the language switch and save.
    /// </summary>
    private readonly ILanguageContext _languageContext;


    public UpdateCultureHandler(IServiceProvider serviceProvider, ILogger<UpdateCultureHandler> logger, IKioskPropertyProvider kioskPropertyProvider, ILanguageContext languageContext)
        : base(serviceProvider, logger)
    {
        _kioskPropertyProvider = kioskPropertyProvider;
        _languageContext = languageContext;
    }

    /// <summary>
    /// Reads user_id, language and set_as_default from the command's raw arguments, checks whether
    /// a change is allowed, and switches the language. When set_as_default is given, it also stores
    /// the language as the terminal property. The outcome and any explanatory text are written onto
    /// the command before it is sent back.
    /// </summary>
    public async Task<Unit> Handle(UpdateCultureRequest request, CancellationToken cancellationToken)
    {
        var command = request.Command;
        bool result = false;
        var message = String.Empty;
        var language = String.Empty;
        var userID = String.Empty;
        var defaultSetFlag = false;
        // Without raw arguments all three values stay empty or false, so no change is attempted
        // and the command is reported as failed.
        if (!string.IsNullOrEmpty(command?.RawArgs))
        {
            var arguments = new KioskArguments(command.RawArgs);
            userID = arguments["user_id"]?.ToString();
            language = arguments["language"]?.ToString();
            // Only the exact text "1" marks the language as the new default. A missing key yields
            // null, which counts as false.
            defaultSetFlag = arguments["set_as_default"]?.ToString() == "1";
        }

        Logger.LogInformation("Зміна мови user_id = {0}, language = {1}, set_as_default = {2}.", userID, language, defaultSetFlag);
        var def = await _kioskPropertyProvider.GetStringAsync(Galdelin.Kiosk.Data.Enums.KioskPropertyKeys.Language, "", cancellationToken);
        var defLanguage = def;
        // A change is allowed only when the stored language does not match the Name of any
        // registered culture. For example, an empty stored value lets any language through, while
        // a stored value equal to a registered culture's name sends the code to the refusal branch
        // below.
        var changeAllowed = !_languageContext.RegisteredCultures.Any(x => x.Name == defLanguage);

        if (!String.IsNullOrEmpty(language))
        {
            if (defaultSetFlag && changeAllowed)
            {
                // The property is written before the switch, so the new default is stored even if
                // ChangeAndSaveLanguage then returns false.
                await Mediator.Send(new Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks.UpdateKioskProperty(Galdelin.Kiosk.Data.Enums.KioskPropertyKeys.Language, language, false));
                result = _languageContext.ChangeAndSaveLanguage(language);
            }
            else if (!defaultSetFlag && changeAllowed)
            {
                result = _languageContext.ChangeAndSaveLanguage(language);
            }
            else
            {
                message += "На терміналі заборонено змінювати мову. ";
            }
        }

        // Any path that leaves result false appends this text. An empty language argument gives
        // only this sentence, while a refused change carries both sentences.
        if (!result)
        {
            message += "Мову не змінено. ";
        }

        if (command != null)
        {
            // The outcome travels on the command object itself rather than as separate arguments
            // to SendCommandResult.
            command.ExecutedSuccess = result;
            command.ErrorMessage = message;
        }

        await SendCommandResult(command, cancellationToken);

        return Unit.Value;
    }
}

/// <summary>
/// Команда на обновление словаря реквизитов
/// </summary>
public class UpdateDetailsDictionaryHandler : BaseCommandHandler, IRequestHandler<UpdateDetailsDictionary>
{
    /// <summary>
    /// Repository that receives the downloaded details dictionary and the blacklisted detail keys.
    /// </summary>
    private readonly DetailsRepository _detailsRepository;

    public UpdateDetailsDictionaryHandler(IServiceProvider serviceProvider, ILogger<UpdateDetailsDictionaryHandler> logger, DetailsRepository detailsRepository)
        : base(serviceProvider, logger)
    {
        _detailsRepository = detailsRepository;
    }

    /// <summary>
    /// Downloads the details dictionary and then the blacklist, and stores each one only if it has
    /// entries. Any failure other than cancellation is turned into an unsuccessful result carrying
    /// the exception message, so a result is still sent.
    /// </summary>
    public async Task<Unit> Handle(UpdateDetailsDictionary request, CancellationToken cancellationToken)
    {
        var result = true;
        var message = string.Empty;
        try
        {
            LogStartCommand("Завантаження словнику реквізитів з сервера");

            var response = await UpdatesApiClient.GetDetailsDictionaryAsync(cancellationToken);

            var details = response;
            // A null or empty dictionary is skipped, so the stored dictionary is kept rather than
            // cleared.
            if (details != null && details.Count() > 0)
            {
                Logger.LogInformation("Отримано {0} реквізитів з сервера.", details.Count());

                await _detailsRepository.UpadateDetailsDictionaryAsync(Mapper.Map<List<DetailsDictionary>>(details), cancellationToken);
            }

            // The blacklist is fetched whether or not the dictionary had entries. An exception
            // while fetching or saving the dictionary jumps to the catch block and skips this
            // fetch.
            var responseBlacklistDetails = await UpdatesApiClient.GetBlacklistDetailsDictionaryAsync(cancellationToken);
            var blacklist = responseBlacklistDetails;
            if (blacklist != null && blacklist.Any())
            {
                Logger.LogInformation("Отримано {0} прихованих реквізитів з сервера.", blacklist.Count());
                await _detailsRepository.UpdateBlacklistDetailsKeysAsync(blacklist, cancellationToken);
            }

            
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter lets OperationCanceledException escape the handler, so a
            // cancelled run sends no result. Every other exception becomes result false with its
            // message.
            Logger.LogError(ex, ex.Message);

            Logger.LogError(ex, ex.Message);
            result = false;
            message = ex.Message;
        }

        // This point is reached both after success and after a caught failure.
        await SendCommandResult(request, result, message, cancellationToken);

        LogEndCommand("Оновлення словнику реквізитиів завершено.");

        return Unit.Value;
    }
}

/// <summary>
/// Команда на обновление конфигурации терминала
/// </summary>
public class UpdateKioskConfigurationHandler : BaseCommandHandler,
    IRequestHandler<UpdateKioskConfigurationRequest>
{
    /// <summary>
    /// Applies the server's language before the UI settings are copied.
    /// </summary>
    private readonly ILanguageContext _languageContext;
    /// <summary>
    /// Waited on before any configuration is applied.
    /// </summary>
    private readonly Galdelin.Kiosk.Common.Interfaces.Waiters.IDefaultPageWaiter _defaultPageWaiter;

    public UpdateKioskConfigurationHandler(IServiceProvider serviceProvider, ILogger<BaseCommandHandler> logger, ILanguageContext languageContext, Galdelin.Kiosk.Common.Interfaces.Waiters.IDefaultPageWaiter defaultPageWaiter)
        : base(serviceProvider, logger)
    {
        _languageContext = languageContext;
        _defaultPageWaiter = defaultPageWaiter;
    }

    /// <summary>
    /// Deserializes the pushed configuration from the command's raw arguments and applies the
    /// language. It then merges every settings section, saves the settings, sends the result and
    /// restarts the application.
    /// </summary>
    public async Task<Unit> Handle(UpdateKioskConfigurationRequest request, CancellationToken cancellationToken)
    {
        Logger.LogInformation("Выполнение команды на обновление настроек терминала");
        await _defaultPageWaiter.WaitAsync(default, 5, cancellationToken);
        var command = request.Command;
        // RawArgs must hold the JSON form of UpdateConfigurationCommand. A JSON null literal
        // yields null and is rejected below.
        var configuration = JsonConvert.DeserializeObject<UpdateConfigurationCommand>(command.RawArgs);

        if (configuration == null)
            throw new ArgumentNullException("Возникла проблема с параметрами команды. Обратитесь в службу поддержки CalleRen.");

        // The language is applied before UiConfiguration is copied into UISettings. SetLanguage
        // compares the request against the current UISettings.Language, and copying first would
        // make the two equal and skip the switch. An invalid culture throws here, before any
        // section is copied, saved or the application restarted.
        if (!string.IsNullOrEmpty(configuration.UiConfiguration?.Language))
            SetLanguage(configuration.UiConfiguration.Language, configuration.UserId);

        // Each call copies only the non-null server values onto the matching local section. A null
        // server section leaves the local one unchanged.
        UpdateSettings(configuration.NetworkConfiguration, Settings.NetworkSettings);
        UpdateSettings(configuration.LoggerConfiguration, Settings.LoggerSettings);
        UpdateSettings(configuration.ValidatorConfiguration, Settings.ValidatorSettings);
        UpdateSettings(configuration.UiConfiguration, Settings.UISettings);
        UpdateSettings(configuration.DeviceConfiguration, Settings.DeviceSettings);
        UpdateSettings(configuration.PrintersConfiguration, Settings.PrintersSettings);
        UpdateSettings(configuration.PaymentsSettings, Settings.PaymentsSettings);
        UpdateShutDownSettings(configuration.TerminalActivity, out var shutdownMessage);
        UpdateSettings(configuration.StatisticsSettings, Settings.StatisticsSettings);
        UpdateSettings(configuration.BarcodeReaderSettings, Settings.BarcodeReaderSettings);
        UpdateSettings(configuration.ServiceMenuSettings, Settings.ServiceMenuSettings);
        UpdateSettings(configuration.HealthSettings, Settings.HealthSettings);
        UpdateSettings(configuration.StartupScriptsSettings, Settings.StartupScriptsSettings);
        UpdateSettings(configuration.CashDeskSettings, Settings.CashDeskSettings);

        SettingsManager.Save();
        // The result carries the shutdown message as its text. It is sent after the settings are
        // saved and before the restart call.
        await SendCommandResult(command, true, shutdownMessage, cancellationToken);

        lock (SettingsManager)
        {
            SettingsManager.Save();
        }

        Logger.LogInformation("Перезагрузка ПО");

        ApplicationController.Restart();

        return Unit.Value;
    }



    /// <summary>
    /// Switches the UI culture only when the requested name differs, ignoring case, from
    /// UISettings.Language, then checks that the context really switched. For example, a request
    /// for "uk-UA" while the setting holds "UK-ua" returns at once. If the context ends on a
    /// culture whose name does not match the request ignoring case, an ArgumentException stops the
    /// whole command.
    /// </summary>
    private void SetLanguage(string cultureInfo, int? userId)
    {
        Logger.LogInformation("Обновление параметра Language на {0} пользователем {1}", cultureInfo, userId);

        var def = Settings.UISettings.Language;

        if (string.Equals(def, cultureInfo, StringComparison.CurrentCultureIgnoreCase))
            return;

        _languageContext.ChangeLanguage(cultureInfo);

        if (_languageContext.Culture.Name.ToUpper() != cultureInfo.ToUpper())
        {
            throw new ArgumentException("Не удалось изменить язык. Попытка установить неверное значение: <" + cultureInfo + "> которое является недопустимым для данного терминала");
        }
    }

    /// <summary>
    /// Uses reflection to copy every public property of the server object whose value is not null
    /// onto the local property with the same name, matched ignoring case. A null server value keeps
    /// the local value, so the server only has to send what changes. First throws if the local type
    /// has no property of that name, and SetValue throws if the value does not fit the local
    /// property's type.
    /// </summary>
    private static void UpdateSettings<TServer, TLocal>(TServer? serverConfiguration, TLocal? localConfiguration) where TLocal : new()
    {
        if (serverConfiguration == null)
            return;

        if (localConfiguration == null)
            localConfiguration = new TLocal();

        var serverPropeties = typeof(TServer).GetProperties();
        var localPropeties = typeof(TLocal).GetProperties();

        foreach (var serverProperty in serverPropeties)
        {
            var value = serverProperty.GetValue(serverConfiguration, null);
            if (value != null)
            {
                var localProperty = localPropeties.First(lp => lp.Name.Equals(serverProperty.Name, StringComparison.InvariantCultureIgnoreCase));
                localProperty.SetValue(localConfiguration, value, null);
            }
        }
    }

    /// <summary>
    /// Printer settings are merged field by field. The server sends a single Printer description,
    /// and that description is applied to every local printer, while each ?? keeps the local value
    /// when the server field is null.
    /// </summary>
    private static void UpdateSettings(PrintersConfiguration? server, PrintersSettings? local)
    {
        if (server == null)
            return;

        local.EncashCheckCount = server.EncashCheckCount ?? local.EncashCheckCount;
        local.EncashmentCheckType = server.EncashmentCheckType ?? local.EncashmentCheckType;
        local.UsePrinterManager = server.UsePrinterManager ?? local.UsePrinterManager;
        local.WorkWithoutPrinter = server.WorkWithoutPrinter ?? local.WorkWithoutPrinter;
        local.QrErrorCorrectionLevel = server.QrErrorCorrectionLevel ?? local.QrErrorCorrectionLevel;

        // Without a server printer, or with no local printers, only the five top-level printer
        // settings above change.
        if (server.Printer == null)
            return;

        if (!local.Printers.Any())
            return;

        var serverPrinter = server.Printer;

        // For example, with two local printers and a server Port set, both printers get that port,
        // while fields the server left null keep each printer's own value.
        foreach (var printer in local.Printers)
        {
            printer.CharSize = serverPrinter.CharSize ?? printer.CharSize;
            printer.CheckStatus = serverPrinter.CheckStatus ?? printer.CheckStatus;
            printer.CutAfterPrint = serverPrinter.CutAfterPrint ?? printer.CutAfterPrint;
            printer.Port = serverPrinter.Port ?? printer.Port;
            printer.PrintAsImage = serverPrinter.PrintAsImage ?? printer.PrintAsImage;
            printer.CutAfterPrint = serverPrinter.CutAfterPrint ?? printer.CutAfterPrint;
            printer.UseCommands = serverPrinter.UseCommands ?? printer.UseCommands;
            printer.PrinterMarginLeft = serverPrinter.PrinterMarginLeft ?? printer.PrinterMarginLeft;
            printer.PrinterMarginRight = serverPrinter.PrinterMarginRight ?? printer.PrinterMarginRight;
        }
    }

}

/// <summary>
/// Команда на обновление свойств терминала
/// </summary>
public class UpdateKioskPropertiesHandler : BaseCommandHandler, IRequestHandler<UpdateKioskPropertiesRequest>
{
    /// <summary>
    /// Waited on after the properties are stored and before the status is sent.
    /// </summary>
    private readonly Galdelin.Kiosk.Common.Interfaces.Waiters.IDefaultPageWaiter _defaultPageWaiter;

    public UpdateKioskPropertiesHandler(IServiceProvider serviceProvider, ILogger<UpdateKioskPropertiesHandler> logger, Galdelin.Kiosk.Common.Interfaces.Waiters.IDefaultPageWaiter defaultPageWaiter)
        : base(serviceProvider, logger)
    {
        _defaultPageWaiter = defaultPageWaiter;
    }

    /// <summary>
    /// Fetches the terminal properties from the server, stores them and publishes
    /// KioskPropertiesUpdated. It then sends a success status and restarts either the application
    /// or the operating system, depending on the LatencySyncPage property.
    /// </summary>
    public async Task<Unit> Handle(UpdateKioskPropertiesRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Получение свойств терминала с сервера...");

        var response = await UpdatesApiClient.GetKioskInfoAsync(cancellationToken);

        var info = response;

        // A null response throws, so no status is sent and neither restart is called.
        if (info != null)
        {
            Logger.LogInformation("Свойства терминала получены с сервера");

            await Mediator.Send(new Galdelin.Kiosk.Data.Handlers.Requests.Kiosks.UpdateKioskProperties(info), cancellationToken);

            // The notification is published only after the mediator request that stores the
            // properties has completed.
            await Mediator.Publish(new KioskPropertiesUpdated(), cancellationToken);

            await _defaultPageWaiter.WaitAsync(default, 5, cancellationToken);

            // The status is sent before either restart call.
            if (request.Command != null)
                await Mediator.Send(new SendCommandStatusSafeRequest(request.Command, true), cancellationToken);

            // The property is read after the update above, so the freshly stored value decides the
            // restart kind.
            var latencySyncPage = await Mediator.Send(new Galdelin.Kiosk.Data.Handlers.Requests.Kiosks.GetKioskProperty(Galdelin.Kiosk.Data.Enums.KioskPropertyKeys.LatencySyncPage, null));

            // Only the exact value "1" restarts the application. A missing property or any other
            // text leads to an operating system restart.
            var isSyncPage = latencySyncPage == "1";

            if (isSyncPage)
                ApplicationController.Restart();
            else
                ApplicationController.RestartOS();

        }
        else
        {
            throw new Exception("Свойства терминала не получены с сервера");
        }
        return Unit.Value;
    }
}

/// <summary>
/// Обработчик запросов на обновление словарей мов
/// </summary>
public class UpdateLanguagesHandler : BaseCommandHandler, IRequestHandler<UpdateLanguagesRequest>
{
    public UpdateLanguagesHandler(IServiceProvider serviceProvider, ILogger<UpdateLanguagesHandler> logger)
        : base(serviceProvider, logger)
    {
    }

    /// <summary>
    /// Fetches the default translations, maps them to Translation objects, stores them and
    /// publishes LanguagesUpdated. It sends only the status, and only when a command is present.
    /// </summary>
    public async Task<Unit> Handle(UpdateLanguagesRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Оновлення словників мов.");

        var response = await UpdatesApiClient.GetLanguagesAsync(cancellationToken);

        var info = response;
        // Count() enumerates the response. With four languages the message reports 4, and the same
        // text is sent with the status.
        var message = $"З сервера отримано {info.Count()} мов за замовчуванням";

        Logger.LogInformation(message);

        await Mediator.Send(new UpdateTranslations(Mapper.Map<List<Translation>>(info)), cancellationToken);
        await Mediator.Publish(new LanguagesUpdated(), cancellationToken);

        if (request.Command != null)
            await Mediator.Send(new SendCommandStatusSafeRequest(request.Command, true, message), cancellationToken);

        LogEndCommand("Оновлення словників мов завершено");

        return Unit.Value;
    }
}
