/*
 * Checks the image files of active ad banners, re-downloads those that fail validation and returns
 * how many became valid. A static semaphore lets only one check run at a time across all handler
 * instances. A call that arrives while another check is running returns 0 at once instead of
 * waiting. After the download every item is validated again. AdsUpdated is published only if at
 * least one image was recovered.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Handlers.Requests.Ads;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Interfaces.DB;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

/// <summary>
/// Перевіряємо картинки рекламних банерів. Відсутні — докачуємо загальним <see cref="IContentDownloader"/>.
/// </summary>
public class ValidateAdsContentHandler : IRequestHandler<ValidateAdsContent, int>
{
    /// <summary>Щоб одночасно не виконувалось кілька перевірок.</summary>
    private static readonly SemaphoreSlim _lock = new(1, 1);

    private readonly IDbAdManager _adManager;
    private readonly IContentDownloader _contentDownloader;
    private readonly IOptions<AppOptions> _appOptions;
    private readonly IMediator _mediator;
    private readonly ILogger<ValidateAdsContentHandler> _logger;

    public ValidateAdsContentHandler(
        IDbAdManager adManager,
        IContentDownloader contentDownloader,
        IOptions<AppOptions> appOptions,
        IMediator mediator,
        ILogger<ValidateAdsContentHandler> logger)
    {
        _adManager = adManager;
        _contentDownloader = contentDownloader;
        _appOptions = appOptions;
        _mediator = mediator;
        _logger = logger;
    }

    public async Task<int> Handle(ValidateAdsContent request, CancellationToken cancellationToken)
    {
        // A zero timeout never blocks, and false means another check holds the lock. A cancelled
        // token throws before the lock is taken. Because the try starts below, Release never runs
        // for a lock this call does not hold.
        if (!await _lock.WaitAsync(0, cancellationToken))
        {
            return 0;
        }

        try
        {
            var ads = await _adManager.GetActiveAdsAsync(cancellationToken);
            // ToList fixes the set of failing items, so the same list is downloaded and then
            // rechecked.
            var invalid = AdContents.FromAds(ads).Where(x => !IsValid(x)).ToList();

            if (invalid.Count == 0)
            {
                return 0;
            }

            _logger.LogInformation("Докачування картинок банерів: {Count}.", invalid.Count);

            await _contentDownloader.DownloadAllAsync(invalid, cancellationToken);

            // Each item is revalidated after the download. For example, with 5 invalid items of
            // which 3 pass afterwards, the log shows Loaded 3 and Failed 2, AdsUpdated is
            // published and 3 is returned.
            var loaded = invalid.Count(IsValid);

            _logger.LogInformation(
                "Докачано картинок банерів: {Loaded}, не вдалося: {Failed}.",
                loaded,
                invalid.Count - loaded);

            if (loaded > 0)
            {
                await _mediator.Publish(new AdsUpdated(), cancellationToken);
            }

            return loaded;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// A validation exception is logged and counted as invalid. One bad item therefore does not
    /// abort the pass; it is added to the download list, or counted as failed on the recheck.
    /// </summary>
    private bool IsValid(Content content)
    {
        try
        {
            return AdContents.IsValid(content, _appOptions.Value.ContentPath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка перевірки картинки банера {Path}", content.Path);
            return false;
        }
    }
}
