/*
 * Re-downloads the services named in the services_to_update argument whose content has changed. It
 * asks the updates API for their hashes and keeps those whose hash differs from the stored one or
 * is missing locally. For each of these it replaces the database record and downloads the service
 * image. A faulted, timed-out or failed download causes the whole list to be passed again, up to
 * three passes in all. Afterwards the service groups are cleared, the language dictionary is
 * reloaded and ServicesUpdated is published.
 */
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Service;
using System.ServiceModel;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;
public class UpdateServiceHandler : BaseCommandHandler, IRequestHandler<UpdateService>
{
    private readonly IDBServices _dBServices;
    private readonly IServiceGroupsRepository _serviceGroupsRepository;
    private readonly IContentDownloader _contentDownloader;
    public UpdateServiceHandler(IServiceProvider serviceProvider,
                         ILogger<UpdateServiceHandler> logger,
                         IDBServices dBServices,
                         IServiceGroupsRepository serviceGroupsRepository,
                         IContentDownloader contentDownloader)
        : base(serviceProvider, logger)
    {
        _dBServices = dBServices;
        _serviceGroupsRepository = serviceGroupsRepository;
        _contentDownloader = contentDownloader;
    }
    public async Task<Unit> Handle(UpdateService request, CancellationToken cancellationToken)
    {
        var command = request.Command;
        try
        {
            LogStartCommand("Оновлення сервісів...");
            // Stays empty when RawArgs is empty. In that case nothing is fetched, and only the
            // command end is logged and sent.
            var toUpdate = new List<int>();
            if (!string.IsNullOrEmpty(request.Command.RawArgs))
            {
                var args = new KioskArguments(request.Command.RawArgs);
                // Entries that are not integers, and a literal 0, become 0 and are dropped; for
                // example, entries "12", "abc" and "7" give [12, 7]. A missing argument keeps the
                // empty list.
                toUpdate = args["services_to_update"]?.GetNullableList()?.Select(x => int.TryParse(x, out var id) ? id : 0)?.Where(x => x != 0)?.ToList() ?? toUpdate;
            }

            if (toUpdate.Any())
            {
                Logger.LogInformation("Сервіси які необхідно оновити: " + toUpdate.AggregatedStringWithSeparator(",") + ".");

                var toScan = await UpdatesApiClient.GetServicesInfoHashZipAsync(new GetServicesInfoHashArgs() { ServiceIds = toUpdate }, cancellationToken);
                Logger.LogInformation($"З сервера отримано хеші {toScan.Count} сервісів.");

                // Maps each local service id to its stored hash.
                IDictionary<int, string> existing = await _dBServices.GetExistingServicesAsync(cancellationToken);
                if (existing.Any())
                {
                    // A service stays when its local hash exists and differs, or when it has no
                    // local entry or an empty hash. For example, server hash "b" stays against
                    // local "a" but is dropped against local "b". With no local services at all,
                    // every returned entry is kept.
                    toScan = toScan.Where(x => (existing.TryGetValue(x.ServiceId, out var hash) && hash != x.ServiceHash) || string.IsNullOrEmpty(hash)).ToList();
                }

                if (toScan.Count > 0)
                {
                    int successUpdateCount = 0;
                    int faultServicesUpdateCount = 0;
                    var retryCount = 0;
                    // Each pass walks the whole toScan list again. Pass numbers are logged from 0,
                    // and at most three passes run while the previous pass had any fault.
                    do
                    {
                        faultServicesUpdateCount = 0;
                        Logger.LogInformation($"Виявлено {toScan.Count} потребуючих оновлення. Спроба оновлення ({retryCount++})");
                        foreach (var service in toScan)
                        {
                            try
                            {
                                LogStartCommand($"Отримання сервісу №{service.ServiceId} і його комісій...");

                                // Repeats the filter's hash test, so a service seen as current is
                                // skipped without counting as either a success or a fault.
                                existing.TryGetValue(service.ServiceId, out string hash);
                                if (string.IsNullOrEmpty(hash) || service.ServiceHash != hash)
                                {
                                    var updateServiceResult = await UpdatesApiClient.GetServiceAsync(service.ServiceId, cancellationToken);

                                    if (updateServiceResult is null || updateServiceResult.Service is null)
                                    {
                                        Logger.LogInformation($"Не вдалося завантажити сервіс №{service.ServiceId}");
                                        // An empty response is skipped without counting as a
                                        // fault, so on its own it does not cause another pass.
                                        continue;
                                    }

                                    var serv = Mapper.Map<Data.Model.Services.Service>(updateServiceResult);
                                    Logger.LogInformation($"Видаляємо сервіс: {service.ServiceId}.");
                                    // The old record is deleted before the mapped one is written,
                                    // so the service and its fees are replaced rather than merged.
                                    await _dBServices.DeleteAsync(service.ServiceId, cancellationToken);

                                    await _dBServices.UpdateAsync(new List<Data.Model.Services.Service>() { serv }, cancellationToken);
                                    await _contentDownloader.DownloadAsync(serv.Image, cancellationToken);

                                    LogEndCommand($"Отримання сервісу №{service.ServiceId}  і його комісій з серверу завершено.");
                                    successUpdateCount++;
                                }
                            }
                            catch (CommunicationObjectFaultedException e)
                            {
                                // Communication faults, timeouts and other errors are counted per
                                // service. The loop then moves on to the next service, and the
                                // count triggers a further pass.
                                faultServicesUpdateCount++;

                                Logger.LogError("CommunicationObjectFaultedException: " + e.Message);
                                Logger.Error(e);
                            }
                            catch (TimeoutException e)
                            {
                                faultServicesUpdateCount++;

                                Logger.LogError("TimeoutException: " + e.Message);
                                Logger.Error(e);
                            }
                            catch (Exception ex) when (ex is not OperationCanceledException)
                            {
                                faultServicesUpdateCount++;
                                Logger.Error(ex);
                            }
                        }
                    } while (faultServicesUpdateCount > 0 && retryCount < 3);

                    // Runs once after all passes, however many services failed.
                    await _serviceGroupsRepository.ClearGroupsAsync(cancellationToken);
                }
                else
                {
                    Logger.LogInformation("Всі сервіси в актуальному стані.");
                    if (command != null)
                        command.ErrorMessage += "Всі сервіси в актуальному стані.";
                }
            }
            LogEndCommand("Оновлення сервісів...");
            await SendCommandResult(command, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Errors outside the per-service handling are logged and sent as the command's failed
            // result. The dictionary reload and the ServicesUpdated notification below still run.
            Logger.LogError("Помилка під час оновлення сервісів. " + ex.Message, ex);

            await SendCommandResult(command, false, ex.Message, cancellationToken);
        }

        ReloadLanguageDictionary();

        await Mediator.Publish(new Common.Notifications.ServicesUpdated(), cancellationToken);

        return Unit.Value;
    }
}
