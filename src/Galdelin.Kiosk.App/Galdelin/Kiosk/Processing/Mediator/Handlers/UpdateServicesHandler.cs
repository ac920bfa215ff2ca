/*
 * Refreshes the kiosk's local buttons and services from the update server in one request and
 * reports the outcome. Handle runs the button pass and then the service pass and joins their
 * status lines. Each pass compares server hashes with stored ones, fetches only new or changed
 * items, downloads their images through the content downloader and drops items whose images cannot
 * be obtained. Afterwards the language dictionary is always reloaded and a ServicesUpdated
 * notification is published. The combined text is logged and, when the request carries a command,
 * sent back as that command's status.
 */
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Processing.Extensions;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Service;
using Garvifen.Common.BusinessObjects;
using Service = Galdelin.Kiosk.Data.Model.Services.Service;

/// <summary>
/// Обработчик запроса обновления сервисов с сервера.
/// </summary>
namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class UpdateServicesHandler :
        BaseCommandHandler,
        IRequestHandler<UpdateServicesRequest>
    {
        private readonly IContentDownloader _contentDownloader;
        private readonly IServiceGroupsRepository _serviceGroupsRepository;
        private readonly IButtonsRepository _buttonsRepository;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="UpdateServicesHandler"/>.
        /// </summary>
        /// <param name="serviceProvider">Провайдер сервисов.</param>
        /// <param name="logger">Сервис для ведения журнала.</param>
        /// <param name="contentDownloader">Сервис загрузки файлов(Изображений сервисов).</param>
        /// <param name="buttonsRepository">Репозиторий кнопок.</param>
        /// <param name="serviceGroupsRepository">Репозиторий групп сервисов.</param>
        public UpdateServicesHandler(
            IServiceProvider serviceProvider,
            ILogger<UpdateServicesHandler> logger,
            IContentDownloader contentDownloader,
            IButtonsRepository buttonsRepository,
            IServiceGroupsRepository serviceGroupsRepository)
            : base(serviceProvider, logger)
        {
            _contentDownloader = contentDownloader;
            _buttonsRepository = buttonsRepository;
            _serviceGroupsRepository = serviceGroupsRepository;
        }

        /// <summary>
        /// The button pass runs before the service pass, and each returns a status fragment. If
        /// either pass throws, including on cancellation, the exception leaves Handle after the
        /// finally block, so nothing is logged and no command status is sent.
        /// </summary>
        public async Task<Unit> Handle(UpdateServicesRequest request, CancellationToken cancellationToken)
        {
            string message;

            try
            {
                message = await UpdateButtonsAsyncV2(cancellationToken);
                message += await UpdateServicesAsync(cancellationToken);
            }
            finally
            {
                // Перезагрузить словарь переводов для отображения текста на других языках.
                ReloadLanguageDictionary();
                // CancellationToken.None is used so the notification is still published after a
                // failed or cancelled update.
                await Mediator.Publish(new ServicesUpdated(), CancellationToken.None);
            }

            Logger.LogInformation(message);

            // Without an attached command, the log entry is the only record of the result. The
            // status is always sent as successful, and counts of failed items are carried only in
            // the message text.
            if (request.Command != null)
            {
                await Mediator.Send(new SendCommandStatusSafeRequest(request.Command, true, message), cancellationToken);
            }

            return Unit.Value;
        }



        private async Task<string> UpdateButtonsAsync(CancellationToken cancellationToken)
        {
            LogStartCommand("Получение кнопок с сервера.");

            List<Button> buttons = Mapper.Map<List<Button>>(
                await UpdatesApiClient.GetButtonsAsync(cancellationToken));

            LogStartCommand("Получение новых и измененных кнопок с сервера.");

            // Скачиваем файлы всех кнопок, у которых удалось получить файлы.
            var notLoadedButtonIds = new List<int>();

            foreach (var button in buttons)
            {
                int buttonId = button.Id;
                try
                {
                    if (button.Image != null)
                    {
                        await _contentDownloader.DownloadAllAsync(new List<Content>
                            {
                                button.Image,
                                button.HotImage,
                                button.NormalImage,
                                button.TopButtonImage,
                                button.UnivarsalImage,
                            },
                            cancellationToken);
                    }
                    else
                    {
                        Logger.LogWarning("Не установлено изображение для кнопки {ButtonId}", buttonId);
                        notLoadedButtonIds.Add(buttonId);
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Logger.LogError(ex, "Ошибка при загрузке кнопки {ButtonId}", buttonId);
                    notLoadedButtonIds.Add(buttonId);
                }
            }

            // Если document не загрузился, то нам нет смысла сохранять сервис, т.к.
            // он всё равно не может быть отображён.
            if (notLoadedButtonIds.Any())
            {
                Logger.LogInformation("Удаление кнопок при загрузке которых возникла ошибка {NotLoadedButtonIds}.", notLoadedButtonIds);
                buttons = buttons.Where(x => !notLoadedButtonIds.Contains(x.Id)).ToList();
            }

            if (buttons.Any())
            {
                Logger.LogInformation("Сохранение полученных кнопок в БД. Count: {Count}", buttons.Count);
                await Mediator.Send(new Data.Handlers.Requests.Services.UpdateButtons(buttons), cancellationToken);
                LogEndCommand("Загрузка кнопок завершена.");
            }

            string message = $"✅ Обновлено кнопок: {buttons.Count}\r\n";
            message += notLoadedButtonIds.Count > 0 ? $"\t❗\uFE0F Не обновлено: {notLoadedButtonIds.Count}\r\n" : string.Empty;

            return message;
        }

        /// <summary>
        /// Deletes buttons the server no longer lists, then fetches details and images only for new
        /// or changed buttons, and saves those whose images downloaded.
        /// </summary>
        private async Task<string> UpdateButtonsAsyncV2(CancellationToken cancellationToken)
        {
            LogStartCommand("Отримання хешів кнопок з сервера.");
            var newButtonsHashes = await UpdatesApiClient.GetButtonHashesAsync(cancellationToken);
            IList<Garvifen.Common.BusinessObjects.ButtonHash> existingButtonsHashes = await _buttonsRepository.GetButtonsHashesAsync(cancellationToken);

            // A button counts as new or updated when the store has its id with a different hash,
            // or lacks the id entirely. Example: stored {1:a, 2:b} and server {1:a, 2:c, 3:d} give
            // [2, 3], so button 1 is skipped. If the server sent only {2:c}, oldButtons would be
            // [1].
            var newOrUpdatedButtonIdList = newButtonsHashes
                .Where(nb => existingButtonsHashes.Any(eb => eb.ButtonId == nb.ButtonId && !eb.Hash.Equals(nb.Hash)) || existingButtonsHashes.All(eb => eb.ButtonId != nb.ButtonId))
                .Select(x => x.ButtonId)
                .ToList();

            //кнопки которые есть в БД но нет в притшедших хешах, их надо удалить
            var oldButtons = existingButtonsHashes.Where(eb => newButtonsHashes.All(nb => nb.ButtonId != eb.ButtonId)).Select(x => x.ButtonId).ToList();

            var buttons = new List<Button>();

            LogStartCommand("Отримання нових та змінених кнопок.");

            // Скачиваем файлы всех кнопок, у которых удалось получить файлы.
            var notLoadedButtonIds = new List<int>();

            // Buttons are fetched one at a time. A failure for one id is logged and recorded
            // without stopping the loop. An OperationCanceledException is excluded by the catch
            // filter and aborts the whole update.
            foreach (int buttonId in newOrUpdatedButtonIdList)
            {
                try
                {
                    var button = Mapper.Map<Button>(
                        await UpdatesApiClient.GetButtonInfoZipAsync(buttonId, cancellationToken));
                    // The button is added before the image check so that one without an image can
                    // still be filtered out by id after the loop. If fetching or mapping throws,
                    // nothing is added for that id.
                    buttons.Add(button);

                    if (button.Image != null)
                    {
                        // All five images are downloaded in one call, and only when the main Image
                        // is set. A null main image marks the button as not loaded.
                        await _contentDownloader.DownloadAllAsync(new List<Content>
                            {
                                button.Image,
                                button.HotImage,
                                button.NormalImage,
                                button.TopButtonImage,
                                button.UnivarsalImage,
                            },
                            cancellationToken);
                    }
                    else
                    {
                        Logger.LogWarning("Не встановлено зображення для кнопки {ButtonId}", buttonId);
                        notLoadedButtonIds.Add(buttonId);
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Logger.LogError(ex, "Помилка під час завантаження кнопки {ButtonId}", buttonId);
                    notLoadedButtonIds.Add(buttonId);
                }
            }

            // Если document не загрузился, то нам нет смысла сохранять сервис, т.к.
            // он всё равно не может быть отображён.
            if (notLoadedButtonIds.HasItems())
            {
                Logger.LogInformation("Видалення кнопок під час завантаження яких виникла помилка {NotLoadedButtonIds}.", notLoadedButtonIds);
                // Failed ids are dropped from the save list only. This method sends no delete for
                // them, so a failed button that is already stored is left as it was.
                buttons = buttons.Where(x => !notLoadedButtonIds.Contains(x.Id)).ToList();
            }


            if (oldButtons.HasItems())
            {
                Logger.LogInformation($"Видалення кнопок. Count: {oldButtons.Count}, ButtonIds: {string.Join(", ", oldButtons)}.");
                // Removal runs before saving. Its ids never overlap the save list because they are
                // absent from the server hashes.
                await Mediator.Send(new RemoveButtons(oldButtons), cancellationToken);
            }
                

            if (buttons.HasItems())
            {
                Logger.LogInformation($"Збереження отриманих кнопок в БД. Count: Count: {buttons.Count}, ButtonIds: {string.Join(", ", buttons.Select(x => x.Id))}.");
                await Mediator.Send(new Data.Handlers.Requests.Services.UpdateButtons(buttons), cancellationToken);
                LogEndCommand("Завантаження кнопок завершено.");
            }

            // The updated count is the number actually saved. For example, 3 changed ids with 1
            // failure give 2 updated and 1 not updated.
            string message = $"✅ Оновлено кнопок: {buttons.Count}\r\n";
            message += notLoadedButtonIds.Count > 0 ? $"\t❗\uFE0F Не не оновлено: {notLoadedButtonIds.Count}\r\n" : string.Empty;

            return message;
        }

        /// <summary>
        /// Runs the same hash-driven sync for services, but the diff comes from GetDiffs over two
        /// id-to-hash dictionaries. Services whose download fails are sent for deletion.
        /// </summary>
        private async Task<string> UpdateServicesAsync(CancellationToken cancellationToken)
        {
            LogStartCommand("Получение хешей сервисов с сервера.");
            // ToDictionary throws ArgumentException if the server lists the same ServiceId twice,
            // which aborts the service pass.
            var newHashes = (await UpdatesApiClient.GetServiceHashesAsync(cancellationToken))
                .ToDictionary(x => x.ServiceId, x => x.ServiceHash);
            var currentHashes = await Mediator.Send(new GetServiceHashes(), cancellationToken);

            var diffsWithHashes = currentHashes.GetDiffs(newHashes);
            var (added, changed, mixed, removed) = diffsWithHashes;

            var removedIds = removed.Select(x => x.Item1).ToList();

            if (removedIds.HasItems())
            {
                Logger.LogInformation("Удаление сервисов не полученных с сервера {RemovedIds}.", removedIds);
                // Services missing from the server are deleted before any fetch, so the deletion
                // stands even if a later step throws.
                await Mediator.Send(new DeleteServices(removedIds), cancellationToken);
            }

            LogStartCommand("Получение новых и измененных сервисов с сервера.");

            var changedServices = new List<Service>();

            // Скачиваем файлы всех сервисов, у которых удалось получить файлы.
            var notLoadedServiceIds = new List<int>();

            // Added and changed ids are handled the same way: the full service is fetched, mapped
            // and stamped with the server hash compared above.
            foreach (var serviceId in added.Concat(changed).Select(x => x.Item1))
            {
                try
                {
                    ServiceInfo dto = await UpdatesApiClient.GetServiceAsync(serviceId, cancellationToken);
                    var service = Mapper.Map<Service>(dto);
                    service.Hash = newHashes[serviceId];

                    if (service.Image != null)
                    {
                        // Images download in sequence, and the service is listed for saving only
                        // after all five calls return. Any exception jumps to the catch and marks
                        // the id as not loaded.
                        await _contentDownloader.DownloadAsync(service.Image, cancellationToken);
                        await _contentDownloader.DownloadAsync(service.TopImage, cancellationToken);
                        await _contentDownloader.DownloadAsync(service.TopImageDisabled, cancellationToken);
                        await _contentDownloader.DownloadAsync(service.IconForServiceInGroup, cancellationToken);
                        await _contentDownloader.DownloadAsync(service.IconForServiceInGroupDisabled, cancellationToken);

                        changedServices.Add(service);
                    }
                    else
                    {

                        Logger.LogWarning("Не установлено изображение для сервиса {ServiceId}", serviceId);
                        notLoadedServiceIds.Add(serviceId);
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Logger.LogError(ex, "Ошибка при загрузке сервиса {ServiceId}", serviceId);
                    notLoadedServiceIds.Add(serviceId);
                }
            }

            // Если document не загрузился, то нам нет смысла сохранять сервис, т.к.
            // он всё равно не может быть отображён.
            if (notLoadedServiceIds.HasItems())
            {
                Logger.LogInformation("Удаление сервисов при загрузке которых возникла ошибка {NotLoadedServiceIds}.", notLoadedServiceIds);
                // Unlike failed buttons, failed service ids are sent in a DeleteServices request
                // rather than simply left out of the save.
                await Mediator.Send(new DeleteServices(notLoadedServiceIds), cancellationToken);
            }

            // Сохранение полученых изменённых сервисов.
            if (changedServices.HasItems())
            {
                string changedServiceIds = string.Join(", ", changedServices?.Select(x => x?.Id.ToString()) ?? Enumerable.Empty<string>());
                Logger.LogInformation("Сохранение измененных сервисов в БД (" + changedServiceIds + ").");
                await Mediator.Send(new UpdateServices(changedServices), cancellationToken);
                LogEndCommand("Загрузка сервисов завершена.");
            }

            // Groups are cleared on every pass that reaches this point, even when nothing changed.
            await _serviceGroupsRepository.ClearGroupsAsync(cancellationToken);

            // The total is the server's service count, not the number stored. For example, 10 on
            // the server with 2 saved and 1 failure reports 10, 2 and 1.
            string message = $"Всего сервисов: {newHashes.Count}\r\n";
            message += $"\t✅ Обновлено: {changedServices.Count}\r\n";
            message += notLoadedServiceIds.Count > 0 ? $"\t❗\uFE0F Не обновлено: {notLoadedServiceIds.Count}\r\n" : string.Empty;

            return message;
        }
    }
}
