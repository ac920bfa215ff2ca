/*
 * Checks every stored media file against its recorded hash and downloads again the ones that are
 * missing or damaged. Each content item with a path is checked by IsFileValid; an exception during
 * the check also marks the item invalid. The invalid items are handed to the downloader in one
 * batch and then checked again. Items that pass the second check are counted as loaded, and if any
 * were loaded a ServicesUpdated notification is published. The handler returns that count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Services;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Utilities;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class ValidateContentHandler : IRequestHandler<ValidateContent, int>
{
    private readonly ContentRepository _contentRepository;
    private readonly IContentDownloader _contentDownloader;
    private readonly IOptions<AppOptions> _appOptions;
    private readonly IMediator _mediator;
    private readonly ILogger<ValidateContentHandler> _logger;

    public ValidateContentHandler(ContentRepository contentRepository, IContentDownloader contentDownloader,
        IOptions<AppOptions> appOptions, IMediator mediator, ILogger<ValidateContentHandler> logger)
    {
        _mediator = mediator;
        _contentRepository = contentRepository;
        _contentDownloader = contentDownloader;
        _appOptions = appOptions;
        _logger = logger;
    }

    public async Task<int> Handle(ValidateContent request, CancellationToken cancellationToken)
    {
        var contents = await _contentRepository.GetAllAsync(cancellationToken);
        var invalid = new List<Content>();

        // Items with a blank path have no file and are neither checked nor downloaded.
        foreach (var content in contents.Where(x => !string.IsNullOrWhiteSpace(x.Path)))
        {
            try
            {
                if (!IsFileValid(content))
                {
                    _logger.LogInformation("Файл {ContentId}, path = {Path} відсутній або пошкоджений.",
                        content.Id, content.Path);
                    invalid.Add(content);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Errors other than cancellation mark the item for download, while cancellation
                // still stops the whole run.
                _logger.LogError(ex, "Помилка перевірки файлу {ContentId}, path = {Path}", content.Id, content.Path);
                invalid.Add(content);
            }
        }

        // The count logged here includes items skipped for a blank path.
        if (invalid.Count == 0)
        {
            _logger.LogInformation("Всі файли мультимедії ({Count}) валідні.", contents.Count);
            return 0;
        }

        _logger.LogInformation("Завантаження невалідних файлів мультимедії: {Count}.", invalid.Count);
        // The whole invalid list goes to the downloader at once, and its success is judged only by
        // the check below.
        await _contentDownloader.DownloadAllAsync(invalid, cancellationToken);

        // The check is repeated after the download, so a file that came back with a wrong hash
        // counts as failed: 5 invalid and 2 still bad gives loaded = 3.
        var failed = invalid.Count(x =>
        {
            try
            {
                return !IsFileValid(x);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Помилка перевірки файлу {ContentId}, path = {Path}", x.Id, x.Path);
                return true;
            }
        });
        var loaded = invalid.Count - failed;
        _logger.LogInformation("Завантажено файлів мультимедії: {Loaded}, не вдалося: {Failed}.", loaded, failed);

        // Listeners are told about new content only when at least one file now passes the check.
        if (loaded > 0)
        {
            await _mediator.Publish(new ServicesUpdated(), cancellationToken);
        }

        return loaded;
    }

    private bool IsFileValid(Content content)
    {
        // Leading slashes are trimmed so that Path.Combine does not treat the content path as
        // rooted and drop ContentPath, e.g. "/img/a.png" lands under ContentPath.
        var path = Path.Combine(_appOptions.Value.ContentPath, content.Path.TrimStart('/'));
        return File.Exists(path) && Cryptography.CheckFileHash(path, content.Hash);
    }
}
