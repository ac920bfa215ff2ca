/*
 * Runs as a hosted background service that checks the local clock once a minute after a 10-second
 * start delay. When the clock reads the recycle hour and minute, it asks the window manager to
 * restart the ad player window, and it does this at most once per calendar date. The loop stops
 * when the host cancels the stopping token, whether during a delay or between checks.
 */
using Galdelin.Kiosk.Interfaces.UI;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Health;

/// <summary>
/// Один раз на добу в тиху годину (03:00) перестворює вікно рекламного плеєра,
/// щоб звільнити накопичені нативні ресурси декодування відео.
/// </summary>
public class AdPlayerNightlyRecycleService : BackgroundService
{
    private readonly ILogger<AdPlayerNightlyRecycleService> _logger;
    private readonly IWindowManager _windowManager;

    private const int RecycleHour = 3;
    private const int RecycleMinute = 0;
    private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Holds the local date of the last restart; null until the first one, so the first matching
    /// minute always triggers.
    /// </summary>
    private DateTime? _lastRecycleDate;

    public AdPlayerNightlyRecycleService(
        ILogger<AdPlayerNightlyRecycleService> logger,
        IWindowManager windowManager)
    {
        _logger = logger;
        _windowManager = windowManager;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Невелика затримка, щоб вікна встигли стартувати, перш ніж перший раз перевіряємо годину.
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Local time is used, so the schedule follows the machine's time zone.
                DateTime now = DateTime.Now;
                // Рецикл не частіше одного разу на добу, у задану хвилину.
                if (now.Hour == RecycleHour && now.Minute == RecycleMinute)
                {
                    // Guards against a second restart on the same date if two checks land within
                    // the same minute.
                    if (_lastRecycleDate != now.Date)
                    {
                        // The date is recorded before the restart is called, so a restart that
                        // throws is logged once and not retried until the next day.
                        _lastRecycleDate = now.Date;
                        _logger.LogInformation("Плановий нічний рецикл вікна рекламного плеєра (звільнення накопичених нативних ресурсів декодування відео).");
                        _windowManager.RestartAdPlayerWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the loop keeps polling, so one failed restart does not
                // stop the service.
                _logger.LogError(ex, "Помилка під час нічного рециклу вікна плеєра");
            }

            try
            {
                await Task.Delay(CheckInterval, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // A cancelled delay ends the loop at once instead of waiting for the next token
                // check.
                break;
            }
        }
    }
}
