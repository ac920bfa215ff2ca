/*
 * Listens to the Kestrel server's event source for heartbeat-slow events and turns each one that
 * runs past a configured percentage over the one-second normal beat into a call to the health
 * service. The event callback only measures, logs and drops a duration into a small bounded
 * channel. A background loop started in StartAsync drains that channel and calls OnHeartbeatSlow,
 * pausing five seconds after each call. Sources can be reported before StartAsync runs, so they
 * are collected first and enabled on start; StopAsync cancels the loop.
 */
using Galdelin.Kiosk.Common.Interfaces.Health;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics.Tracing;
using System.Threading.Channels;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Health
{
    public class KestrelHeartbeatInterceptor : EventListener, IHostedService
    {
        private readonly ILogger<KestrelHeartbeatInterceptor> _logger;
        private readonly IHealthService _healthService;
        private readonly SettingsManager _settingsManager;

        private const string KestrelSourceName = "Microsoft-AspNetCore-Server-Kestrel";
        private const int HeartbeatSlowEventId = 22;
        private const string HeartbeatSlowEventName = "HeartbeatSlow";

        protected Settings Settings => _settingsManager.Settings;
        protected HealthSettings HealthSettings => Settings.HealthSettings;
        
        /// <summary>
        /// Read from settings on each access rather than cached here.
        /// </summary>
        private int HeartbeatSlowThresholdPercentage => HealthSettings.HeartbeatSlowThresholdPercentage;

        private CancellationTokenSource? _cts;
        /// <summary>
        /// Holds Kestrel sources reported before StartAsync. The EventListener base constructor can
        /// already report existing sources, and field initializers run before it, so the bag exists
        /// by then.
        /// </summary>
        private readonly ConcurrentBag<EventSource> _discoveredSources = new();

        /// <summary>
        /// Keeps at most 10 pending durations and drops the oldest when full, so TryWrite never
        /// blocks the event callback and a burst keeps only the latest readings.
        /// </summary>
        private readonly Channel<TimeSpan> _slowHeartbeatChannel = Channel.CreateBounded<TimeSpan>(new BoundedChannelOptions(10)
        {
            FullMode = BoundedChannelFullMode.DropOldest
        });

        public KestrelHeartbeatInterceptor(
            ILogger<KestrelHeartbeatInterceptor> logger,
            IHealthService healthService,
            SettingsManager settingsManager)
        {
            _logger = logger;
            _healthService = healthService;
            _settingsManager = settingsManager;
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            base.OnEventSourceCreated(eventSource);

            if (eventSource.Name == KestrelSourceName)
            {
                _discoveredSources.Add(eventSource);
                
                // Before StartAsync _cts is null, so the source is only stored and enabled later;
                // after StopAsync it is cancelled, so sources created later are not enabled.
                if (_cts != null && !_cts.IsCancellationRequested)
                {
                    EnableEvents(eventSource, EventLevel.Warning, EventKeywords.All);
                }
            }
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _cts = new CancellationTokenSource();

            foreach (var source in _discoveredSources)
            {
                EnableEvents(source, EventLevel.Warning, EventKeywords.All);
            }

            _ = ProcessChannelQueueAsync(_cts.Token);

            return Task.CompletedTask;
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            try
            {
                // The listener receives every Warning-or-above Kestrel event, so this keeps only
                // heartbeat-slow events, matched by id or by name.
                if (eventData.EventId == HeartbeatSlowEventId || eventData.EventName == HeartbeatSlowEventName)
                {
                    TimeSpan heartbeatDuration = ExtractDuration(eventData.Payload);

                    // Нормальний інтервал Kestrel Heartbeat — 1 секунда.
                    var normalBeatTimeSpan = TimeSpan.FromSeconds(1);

                    // Якщо не вдалося розпарсити payload, вибираємо значення трохи більше порогу.
                    if (heartbeatDuration == TimeSpan.Zero)
                    {
                        _logger.LogWarning("Не вдалося розпарсити точну тривалість HeartbeatSlow. Використовується аварійне дефолтне значення.");
                        // Example with a 50 percent threshold: 1000 × 1.5 + 100 = 1600 ms, above
                        // the 1500 ms limit below, so an unparsed event always goes down the
                        // critical path.
                        var fallbackMs = normalBeatTimeSpan.TotalMilliseconds * (1 + (HeartbeatSlowThresholdPercentage / 100.0)) + 100;
                        
                        heartbeatDuration = TimeSpan.FromMilliseconds(fallbackMs);
                    }

                    var thresholdMilliseconds = normalBeatTimeSpan.TotalMilliseconds * (1 + (HeartbeatSlowThresholdPercentage / 100.0));
                    var delay = heartbeatDuration - normalBeatTimeSpan;

                    // Example at 50 percent: a 1.2 s beat is at or under 1500 ms and is only
                    // logged as a warning with a 0.2 s delay; a 1.7 s beat goes on to the critical
                    // log and the channel.
                    if (heartbeatDuration.TotalMilliseconds <= thresholdMilliseconds)
                    {
                        _logger.LogWarning(
                            "Kestrel HeartbeatSlow (в межах норми). Тривалість такту: {Duration:F2} сек. Запізнення на: {Delay:F2} сек.",
                            heartbeatDuration.TotalSeconds, delay.TotalSeconds);
                        
                        return;
                    }

                    _logger.LogCritical(
                        "Kestrel HeartbeatSlow перевищив поріг {Threshold}%. Тривалість такту: {Duration:F2} сек. Запізнення на: {Delay:F2} сек.",
                        HeartbeatSlowThresholdPercentage, heartbeatDuration.TotalSeconds, delay.TotalSeconds);

                    // Записуємо в канал. Швидко, без зависання OnEventWritten!
                    _slowHeartbeatChannel.Writer.TryWrite(heartbeatDuration);
                }
            }
            catch (Exception ex)
            {
                // The try covers every event the listener receives, not only heartbeat events, and
                // the fixed two-second entry written after this reaches the health service just
                // like a real slow beat.
                _logger.LogError(ex, "Помилка в OnEventWritten під час перехоплення Heartbeat");
                
                // Навіть якщо виникла помилка, записуємо заглушку, щоб перевірити "пульс".
                _slowHeartbeatChannel.Writer.TryWrite(TimeSpan.FromSeconds(2));
            }

            base.OnEventWritten(eventData);
        }

        private async Task ProcessChannelQueueAsync(CancellationToken ct)
        {
            // Items that arrive during the five-second pause wait in the channel, up to 10 of
            // them, and each one later causes its own call, so a burst produces spaced calls
            // rather than one call per event.
            await foreach (var heartbeatDuration in _slowHeartbeatChannel.Reader.ReadAllAsync(ct))
            {
                try
                {
                    await _healthService.OnHeartbeatSlow();

                    await Task.Delay(TimeSpan.FromSeconds(5), ct);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка при виконанні _healthService.OnHeartbeatSlow");
                }
            }
        }

        /// <summary>
        /// Returns whichever comes first in the payload: a double, read as seconds, or a TimeSpan.
        /// Failing both, it parses the second item as a TimeSpan string. Zero means nothing usable
        /// was found, and the caller treats zero as a parse failure.
        /// </summary>
        private static TimeSpan ExtractDuration(ReadOnlyCollection<object> payload)
        {
            if (payload == null || payload.Count == 0)
            {
                return TimeSpan.Zero;
            }

            try
            {
                foreach (var item in payload)
                {
                    if (item is double d)
                    {
                        // Шукаємо перше значення double як інтервал такту в секундах.
                        return TimeSpan.FromSeconds(d);
                    }
                    if (item is TimeSpan ts)
                    {
                        return ts;
                    }
                }

                // Fallback: шукаємо другий параметр типу String (він містить фактичне значення)
                if (payload.Count > 1 && payload[1] is string actualStr)
                {
                    if (TimeSpan.TryParse(actualStr, out var parsedTs))
                    {
                        return parsedTs;
                    }
                }
            }
            catch
            {
                // Ignore parsing errors
            }

            return TimeSpan.Zero;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Only stops the queue loop, with nothing drained; a call before StartAsync does
            // nothing because _cts is null.
            _cts?.Cancel();
            return Task.CompletedTask;
        }
    }
}
