/*
 * Shared logic for advert commands. Given advert ids from the server, it fetches each advert and
 * sorts them into adverts to keep and adverts to remove. It downloads missing or changed banner
 * images into the content folder, writes the kept and removed sets to the advert store, and
 * publishes AdsUpdated. The outcome is left on the command's ExecutedSuccess and ErrorMessage;
 * this method never sends it.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Model.Services;
using Interfaces.DB;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Kiosk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public abstract class BaseAdCommandHandler : BaseCommandHandler
{
	protected IDbAdManager AdManager { get; }
	protected IContentDownloader ContentDownloader { get; }
	protected IOptions<AppOptions> AppOptions { get; }

	protected BaseAdCommandHandler(
		IServiceProvider serviceProvider,
		ILogger<BaseCommandHandler> logger)
		: base(serviceProvider, logger)
	{
		// Resolved with GetRequiredService, so a missing registration fails at construction rather
		// than partway through a command.
		AdManager = serviceProvider.GetRequiredService<IDbAdManager>();
		ContentDownloader = serviceProvider.GetRequiredService<IContentDownloader>();
		AppOptions = serviceProvider.GetRequiredService<IOptions<AppOptions>>();
	}

	protected async Task DownloadAndSaveAdsAsync(
		IReadOnlyCollection<int>? adIds,
		bool? needDeactivateCurrent,
		KioskCommand? command,
		CancellationToken token)
	{
		// A throwaway command lets the rest of the method write results unconditionally when the
		// caller has none.
		command ??= new KioskCommand();

		// An empty id list only sets a message, and ExecutedSuccess is left untouched.
		if (adIds == null || adIds.Count == 0)
		{
			Logger.LogInformation("Отриманий список банерів пустий.");
			command.ErrorMessage = "Отриманий список банерів пустий.";
			return;
		}

		Logger.LogInformation(
			"Кількість отриманої реклами для завантаження: {Count}. Завантаження банерів...",
			adIds.Count);

		var ads = new List<TerminalAd>();
		var removedAdIds = new List<int>();
		var errors = new List<string>();

		// Duplicate ids are fetched only once.
		foreach (var adId in adIds.Distinct())
		{
			try
			{
				var ad = await UpdatesApiClient.GetAdAsync(adId, token);
				// An advert that is missing on the server, has no banners or is inactive is queued
				// for removal from the terminal, not treated as an error.
				if (ad == null)
				{
					Logger.LogWarning(
						"Сервер не повернув рекламу {AdId}, видаляємо її з терміналу.",
						adId);

					removedAdIds.Add(adId);
					continue;
				}

				Logger.LogInformation(
					"Отримано рекламу {AdId}: активна {IsActive}, період {DateFrom:dd.MM.yyyy HH:mm} - {DateTo:dd.MM.yyyy HH:mm}, показів {NumberOfShowing}, банерів {DataCount} ({Places}), сервісів {ServicesCount}, теги '{Tags}'.",
					ad.AdId,
					ad.IsActive,
					ad.DateFrom,
					ad.DateTo,
					ad.NumberOfShowing,
					ad.Data?.Count ?? 0,
					string.Join(", ", ad.Data?.Select(x => x?.AdPlace.ToString()) ?? Enumerable.Empty<string>()),
					ad.Services?.Count ?? 0,
					ad.Tags);

				if (ad.Data == null || ad.Data.Count == 0)
				{
					Logger.LogWarning(
						"Реклама {AdId} не містить банерів, видаляємо її з терміналу.",
						adId);

					removedAdIds.Add(adId);
					continue;
				}

				if (!ad.IsActive)
				{
					Logger.LogWarning(
						"Реклама {AdId} неактивна на сервері, видаляємо її з терміналу.",
						adId);

					removedAdIds.Add(adId);
					continue;
				}

				// Expired adverts and adverts with no shows left are still stored, with only a
				// warning; DateTo is compared with local time.
				if (ad.DateTo < DateTime.Now || ad.NumberOfShowing <= 0)
				{
					Logger.LogWarning(
						"Реклама {AdId} збережеться, але не показуватиметься: період завершився або немає показів.",
						adId);
				}

				ads.Add(ad);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				// A fetch failure leaves the advert neither kept nor removed, and its message is
				// collected so the command ends failed.
				Logger.LogError(ex, "Не вдалося отримати рекламу {AdId}", adId);
				errors.Add($"Реклама {adId}: {ex.Message}");
			}
		}

		// Nothing to save: success is cleared only if a fetch failed, so an empty result with no
		// errors leaves ExecutedSuccess untouched.
		if (ads.Count == 0 && removedAdIds.Count == 0)
		{
			Logger.LogInformation("Завантажений список банерів пустий.");

			if (errors.Count > 0)
				command.ExecutedSuccess = false;

			command.ErrorMessage = string.Join(
				"\n",
				errors.Prepend("Завантажений список банерів пустий."));

			return;
		}

		var contents = AdContents.FromAds(ads);

		// Only images missing on disk or with a wrong hash are downloaded, and the same check is
		// repeated afterwards to find which downloads failed.
		var needDownload = contents
			.Where(x => !IsContentValid(x))
			.ToList();

		if (needDownload.Count > 0)
		{
			await ContentDownloader.DownloadAllAsync(needDownload, token);
		}

		var failed = needDownload
			.Where(x => !IsContentValid(x))
			.ToList();

		foreach (var content in failed)
		{
			Logger.LogWarning(
				"Не вдалося завантажити картинку банера {Path}",
				content.Path);
		}

		// Deactivation needs at least one kept advert. An explicit argument wins; otherwise one
		// advert asking for it is enough. For example, a null argument with adverts flagged false
		// and true gives true, while a set with only removals gives false.
		var deactivateCurrent = ads.Count > 0
	&& (needDeactivateCurrent ?? ads.Any(x => x.NeedDeactivateCurrentTerminalAds));

		Logger.LogInformation(
			"Оновлюємо рекламу в БД. Нової: {Count}, видаляємо: {Removed}, деактивація поточної: {Deactivate}.",
			ads.Count,
			removedAdIds.Count,
			deactivateCurrent);

		// Adverts are saved even when some images failed to download; those failures only affect
		// ExecutedSuccess and the summary.
		await AdManager.UpdateAdsAsync(
			ads,
			removedAdIds,
			deactivateCurrent,
			token);

		Logger.LogInformation("Реклама успішно збережена в БД.");

		await Mediator.Publish(new AdsUpdated(), token);

		// Success requires both that every needed image downloaded and that every advert fetch
		// succeeded.
		command.ExecutedSuccess = failed.Count == 0 && errors.Count == 0;

		// Example: 3 kept and 1 removed, with 5 images of which 2 needed download and 1 failed,
		// gives downloaded 1, not needed 3, errors 1.
		var errorParts = new List<string>
		{
			$"Отримано реклами: {ads.Count}, видалено: {removedAdIds.Count}. Завантажено файлів: {needDownload.Count - failed.Count}, не потребують завантаження: {contents.Count - needDownload.Count}, помилок завантаження: {failed.Count}."
		};

		errorParts.AddRange(errors);
		command.ErrorMessage = string.Join("\n", errorParts);
	}

	private bool IsContentValid(Content content)
	{
		try
		{
			// Any exception during the check, such as an unreadable file, counts as invalid, so
			// the file is downloaded again or reported as failed.
			return AdContents.IsValid(content, AppOptions.Value.ContentPath);
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Помилка перевірки файлу {Path}", content.Path);
			return false;
		}
	}
}
