/*
 * Keeps an in-memory set of banners for the terminal's active campaigns and hands one out per
 * screen place without going to the database. ReloadAsync runs once after host start and again on
 * ads or terminal-property notifications. It reads the enable flag and kiosk id, drops banners
 * whose image file is absent, swaps in a new carousel and raises AdsChanged. Get and RegisterClick
 * start background tasks that write the show counter and statistics through the mediator and the
 * ad manager. A banner picked for the validation window is remembered, so WaitValidationAdAsync
 * can hold the caller until its display time runs out.
 */
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Ads;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.KioskConsts.PathData;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Ad;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.DB;

namespace Galdelin.Kiosk.AdvertisementPlayer.Services.Ads
{
    /// <summary>
    /// Рекламна карусель для цього терміналу.
    /// <para>
    /// Банери завантажуються в пам'ять один раз — при старті та при кожному оновленні реклами
    /// (сповіщення <see cref="AdsUpdated"/> або <see cref="KioskPropertiesUpdated"/>).
    /// Усі запити на показ просто беруть банер з пам'яті — в БД не ходять.
    /// Обраний банер одразу позначається показаним: віднімається показ у
    /// <see cref="TerminalAd"/> та пишеться подія у статистику (<see cref="AdStat"/>).
    /// </para>
    /// </summary>
    public class AdProvider : IAdProvider,
        IAsyncAfterHostStartTask,
        INotificationHandler<AdsUpdated>,
        INotificationHandler<KioskPropertiesUpdated>
    {
        private readonly ILogger<AdProvider> _logger;
        private readonly IMediator _mediator;
        private readonly IDbAdManager _adManager;
        private readonly IDBKioskProperties _kioskProperties;
        /// <summary>
        /// Serialises reloads so that two notifications arriving together cannot interleave their
        /// reads and carousel swaps; Get and ContainsAdFor never take this lock.
        /// </summary>
        private readonly SemaphoreSlim _reloadLock = new(1, 1);

        /// <summary>
        /// Replaced whole by ReloadAsync and never changed in place, and volatile so readers on
        /// other threads see the latest reference. It starts empty, so calls made before the first
        /// reload find no banner.
        /// </summary>
        private volatile AdCarousel _carousel = new(Array.Empty<TerminalAd>());
        /// <summary>
        /// Written into every statistics record. It stays 0 until a reload parses the kiosk id
        /// property, and goes back to 0 if that property is not an integer.
        /// </summary>
        private int _kioskId;

        // запис про показ банера у вікні валідації —
        // щоб можна було дочекатися завершення його показу
        private ValidationAdShown? _validationAdShown;

        public AdProvider(ILogger<AdProvider> logger, IMediator mediator, IDbAdManager adManager, IDBKioskProperties kioskProperties)
        {
            _logger = logger;
            _mediator = mediator;
            _adManager = adManager;
            _kioskProperties = kioskProperties;
        }

        /// <inheritdoc />
        public bool IsEnabled { get; private set; }

        /// <inheritdoc />
        public event Action? AdsChanged;

        /// <inheritdoc />
        public AdData? Get(AdPlace place, int? serviceId, IReadOnlyCollection<string>? tags = null)
        {
            // None returns at once, without reading the carousel or writing to the log.
            if (place is AdPlace.None)
            {
                return null;
            }

            // The field is read once, so the whole selection runs on one carousel snapshot even if
            // a reload swaps it in the meantime.
            var entry = _carousel.TakeFor(place, serviceId, tags);

            if (entry is null)
            {
                // A miss is only logged, with tags joined by semicolons; no counter or statistics
                // are written.
                _logger.LogInformation("Банер для {Place} не знайдено. Сервіс: {ServiceId}, теги: '{Tags}'.",
                    place, serviceId?.ToString() ?? "-", tags is null ? string.Empty : string.Join(";", tags));

                return null;
            }

            _logger.LogInformation("Показ банера {AdDataId} (реклама {AdId}, {Image}) на {Place}. Сервіс: {ServiceId}, теги: '{Tags}', залишок показів: {NumberOfShowing}.",
                entry.Ad.AdDataId, entry.Ad.AdId, entry.Ad.Image?.MultimediaName, place, serviceId?.ToString() ?? "-", tags is null ? string.Empty : string.Join(";", tags), entry.TAd.NumberOfShowing);

            if (place is AdPlace.ValidationWindow)
            {
                // The exchange replaces any earlier record, so only the most recent validation
                // banner is waited for. The clock is taken at selection time, not when the banner
                // is drawn.
                Interlocked.Exchange(ref _validationAdShown, new ValidationAdShown(DateTime.UtcNow, entry.Ad.AdTime));
            }

            // The banner is returned without waiting for the counter and statistics writes;
            // RegisterShowAsync and AddStatAsync log their own failures instead of throwing.
            _ = RegisterShowAsync(entry.Ad);

            return entry.Ad;
        }

        /// <inheritdoc />
        public bool ContainsAdFor(AdPlace place, int? serviceId, IReadOnlyCollection<string>? tags = null)
        {
            if (place is AdPlace.None)
            {
                return false;
            }

            return _carousel.ContainsAd(place, serviceId, tags);
        }

        /// <inheritdoc />
        public void RegisterClick(AdData? ad)
        {
            if (ad is null)
            {
                return;
            }

            // A click writes only a statistics record and leaves the show counter as it is.
            _ = AddStatAsync(ad, AdActionType.Click);
        }

        /// <inheritdoc />
        public async Task WaitValidationAdAsync(CancellationToken token = default)
        {
            // Taking and clearing the record in one step means each banner is waited for at most
            // once; a second call returns immediately.
            var shownAd = Interlocked.Exchange(ref _validationAdShown, null);

            // A display time of zero or less leaves nothing to wait for.
            if (shownAd is null || shownAd.AdTime <= 0)
            {
                return;
            }

            // Example: with AdTime 10 and the banner shown 4 s ago, about 6 s remain; if it was
            // shown 12 s ago, the span is negative and the method returns.
            var remaining = shownAd.ShownAt.AddSeconds(shownAd.AdTime) - DateTime.UtcNow;

            if (remaining <= TimeSpan.Zero)
            {
                return;
            }

            _logger.LogInformation("Очікуємо показ банера у вікні валідації ще {Remaining:N1} с.", remaining.TotalSeconds);

            // Cancelling the token ends the wait by throwing out of this method.
            await Task.Delay(remaining, token);
        }

        /// <inheritdoc />
        public async Task ReloadAsync(CancellationToken token = default)
        {
            // The wait sits outside the try. If the call is cancelled while queued, the lock is
            // never taken or released, and AdsChanged is not raised.
            await _reloadLock.WaitAsync(token);

            try
            {
                // Only the exact string "1" turns ads on; any other value turns them off.
                IsEnabled = await _kioskProperties.GetKioskPropertyAsync(KioskPropertyKeys.IsAdEnabled, token) == "1";
                // When parsing fails, TryParse sets _kioskId to 0.
                int.TryParse(await _kioskProperties.GetKioskPropertyAsync(KioskPropertyKeys.KioskId, token), out _kioskId);

                if (!IsEnabled)
                {
                    _logger.LogWarning("Реклама вимкнена на терміналі (властивість {Property} != 1), банери не показуються.", KioskPropertyKeys.IsAdEnabled);
                }

                // якщо реклама вимкнена — карусель порожня
                var tAds = IsEnabled ? await _adManager.GetActiveAdsAsync(token) : new List<TerminalAd>();

                // банери, картинок яких ще немає на диску, просто пропускаємо
                var missing = 0;

                foreach (var tAd in tAds)
                {
                    var count = tAd.Data.Count;
                    // Changes the loaded campaign objects so the carousel sees only banners whose
                    // image is on disk. Example: 3 banners with 1 missing image leave 2 and add 1
                    // to missing.
                    tAd.Data = tAd.Data.Where(IsImageExists).ToList();
                    missing += count - tAd.Data.Count;
                }

                // The carousel is built in full before the assignment, so readers move from the
                // old set to the new one in a single reference write.
                var carousel = new AdCarousel(tAds);

                _carousel = carousel;

                _logger.LogInformation("Рекламу завантажено. Увімкнена: {Enabled}. Кампаній: {AdsCount}, банерів: {BannersCount}, без картинки: {Missing}.",
                    IsEnabled, tAds.Count, carousel.Count, missing);

                foreach (var tAd in tAds)
                {
                    _logger.LogInformation(
                        "Реклама {AdId}: період {DateFrom:dd.MM.yyyy HH:mm} - {DateTo:dd.MM.yyyy HH:mm}, показів {NumberOfShowing}, сервіси: [{Services}], теги: '{Tags}', банери: {Banners}.",
                        tAd.AdId, tAd.DateFrom, tAd.DateTo, tAd.NumberOfShowing, string.Join(",", tAd.Services), tAd.Tags,
                        string.Join(", ", tAd.Data.Select(d => $"{d.AdDataId}:{d.AdPlace}")));
                }

                if (missing > 0)
                {
                    // запускаємо фонову докачку картинок (на наступному оновленні реклами карусель перебудується)
                    _ = ValidateImagesAsync();
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The previous carousel stays in place, because _carousel is assigned only after
                // loading succeeds. IsEnabled and _kioskId may already hold the new values.
                _logger.LogError(e, "Не вдалося завантажити рекламу з БД");
            }
            finally
            {
                // The lock is released before subscribers are notified, so a handler that reads
                // the provider cannot deadlock on it.
                _reloadLock.Release();
            }

            try
            {
                // Also raised after a logged load failure, so subscribers may rebuild from an
                // unchanged carousel. A handler's exception is logged and does not reach the
                // notification sender.
                AdsChanged?.Invoke();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка обробника зміни реклами");
            }
        }

        /// <inheritdoc />
        public Task RunTaskAsync(CancellationToken token = default)
        {
            // The first load happens here, after the host has started.
            return ReloadAsync(token);
        }

        /// <inheritdoc />
        public Task StopTaskAsync(CancellationToken token = default)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Сповіщення <see cref="AdsUpdated"/> — реклама змінилася.
        /// </summary>
        public Task Handle(AdsUpdated notification, CancellationToken cancellationToken)
        {
            return ReloadAsync(cancellationToken);
        }

        /// <summary>
        /// Властивості термінала перезавантажені — оновлюємо.
        /// </summary>
        public Task Handle(KioskPropertiesUpdated notification, CancellationToken cancellationToken)
        {
            // The enable flag and the kiosk id come from terminal properties, so a change to them
            // needs the same full reload.
            return ReloadAsync(cancellationToken);
        }

        /// <summary>
        /// Перевіряє чи є картинка банера серед загального контенту.
        /// Банери без картинки пропускаються.
        /// </summary>
        private bool IsImageExists(AdData data)
        {
            if (data.Image is null || string.IsNullOrEmpty(data.Image.MultimediaName))
            {
                return false;
            }

            // Leading slashes are stripped because Path.Combine drops earlier parts when a later
            // part is rooted. A null catalog puts the file directly under the content path.
            var path = Path.Combine(PathHelper.ContentPath, (data.Image.MultimediaCatalog ?? string.Empty).TrimStart('/', '\\'), data.Image.MultimediaName);

            if (File.Exists(path))
            {
                return true;
            }

            _logger.LogWarning("Картинка банера {AdDataId} (реклама {AdId}) не знайдена: {Path}", data.AdDataId, data.AdId, path);

            return false;
        }

        /// <summary>
        /// Фоново запитуємо відсутні картинки (<see cref="ValidateAdsContent"/>) без циклу.
        /// Наступне оновлення реклами (<see cref="ReloadAsync"/>) побачить нові картинки та оновить карусель.
        /// </summary>
        private async Task ValidateImagesAsync()
        {
            try
            {
                // Yield hands control back to ReloadAsync before the mediator request starts, so
                // the reload is not held up by it.
                await Task.Yield();
                await _mediator.Send(new ValidateAdsContent());
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Не вдалося докачати картинки банерів");
            }
        }

        /// <summary>
        /// Зменшує локальний лічильник реклами та записує подію показу.
        /// </summary>
        private async Task RegisterShowAsync(AdData ad)
        {
            try
            {
                // If the decrement fails, the error is logged and the show is still recorded in
                // the statistics.
                await _adManager.DecrementDisplayAmountOfAdAsync(ad.AdId);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Не вдалося зменшити кількість показів реклами {AdId}", ad.AdId);
            }

            await AddStatAsync(ad, AdActionType.Show);
        }

        /// <summary>
        /// Записує подію реклами у статистику (<see cref="AdStat"/> як eventLog).
        /// </summary>
        private async Task AddStatAsync(AdData ad, AdActionType actionType)
        {
            try
            {
                var stat = new AdStat
                {
                    AdActionType = actionType,
                    AdDataId = ad.AdDataId,
                    AdId = ad.AdId,
                    AdPlace = ad.AdPlace,
                    Date = DateTime.Now,
                    KioskId = _kioskId
                };

                // Shows and clicks both go out as JSON text in one event log entry with source
                // Advertisement and code AdPlayed; AdActionType in the payload tells them apart.
                await _mediator.Send(new AddEventLog(EventSource.Advertisement, EventCode.AdPlayed, JsonConvert.SerializeObject(stat), false));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Не вдалося записати статистику реклами {AdId}", ad.AdId);
            }
        }

        /// <param name="ShownAt">Коли показано банер (UTC).</param>
        /// <param name="AdTime">Час показу банера у секундах.</param>
        private sealed record ValidationAdShown(DateTime ShownAt, int AdTime);
    }
}
