/*
 * Keeps one bridge to the cash register alive inside the host and rebuilds it whenever the
 * settings source reports a change. Start subscribes to the source and applies the current
 * settings. Each change event is debounced and then runs ApplyAsync, which compares the wanted
 * link parameters with the active ones and stops or starts the bridge only when they differ. Stop
 * unsubscribes, cancels any pending change and closes the bridge under the same lock, so start,
 * apply and stop never overlap.
 */
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using CashDesk.Bridge;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.CashDeskGateway;

/// <summary>
/// Тримає міст до каси всередині хоста терміналу: параметри зв'язку бере з
/// <see cref="CashDeskSettings"/> і застосовує під час роботи — змінені налаштування
/// діють без рестарту.
/// </summary>
public sealed class CashDeskHostedService : IHostedService, IDisposable
{
    private readonly ICashDeskSettingsSource _settings;
    private readonly ICashDeskService _service;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<CashDeskHostedService> _logger;
    /// <summary>
    /// Single-entry lock that serialises ApplyAsync and StopAsync, so bridge teardown and startup
    /// never interleave.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// Quiet period after the last settings change before it is applied: 500 ms unless the
    /// constructor is given another value.
    /// </summary>
    private readonly TimeSpan _settleDelay;

    private CashDeskBridge? _bridge;
    private bool _started;

    /// <summary>
    /// Параметри, з якими піднято міст; для TCP ім'я порту — <c>null</c>.
    /// </summary>
    private (string PortName, int BaudRate, int? TcpListenPort, string TcpBindAddress)? _active;

    /// <summary>
    /// Token source of the debounce wait now in flight. It is swapped atomically, so each new
    /// change or Stop cancels the previous wait.
    /// </summary>
    private CancellationTokenSource? _pendingChange;

    public CashDeskHostedService(
        ICashDeskSettingsSource settings,
        ICashDeskService service,
        ILoggerFactory loggerFactory,
        TimeSpan? settleDelay = null)
    {
        _settings = settings;
        _service = service;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<CashDeskHostedService>();
        _settleDelay = settleDelay ?? TimeSpan.FromMilliseconds(500);
    }

    /// <summary>Чи піднято міст до каси зараз.</summary>
    public bool IsRunning => _bridge is not null;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _started = true;
        _settings.Changed += OnSettingsChanged;
        await ApplyAsync();
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _started = false;
        _settings.Changed -= OnSettingsChanged;

        Interlocked.Exchange(ref _pendingChange, null)?.Cancel();

        // Waits without a token so stopping is never abandoned midway. An ApplyAsync that gets the
        // lock after this sees _started false and leaves the bridge down.
        await _lock.WaitAsync(CancellationToken.None);
        try
        {
            await StopBridgeAsync();
        }
        finally
        {
            _lock.Release();
        }
    }

    private async void OnSettingsChanged(object? sender, EventArgs e)
    {
        var pending = new CancellationTokenSource();
        // Debounce example: three changes 100 ms apart cancel the first two waits, so only the
        // third is applied, 500 ms after it arrives.
        Interlocked.Exchange(ref _pendingChange, pending)?.Cancel();
        try
        {
            await Task.Delay(_settleDelay, pending.Token);
            await ApplyAsync();
        }
        catch (OperationCanceledException)
        {
            // Налаштування змінили ще раз — наступний виклик доробить.
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Не вдалося застосувати налаштування каси");
        }
    }

    /// <summary>
    /// Приводить міст у відповідність до поточних налаштувань: вимкнено або хибні —
    /// міст згортається, змінився варіант зв'язку чи його параметри — піднімається новий.
    /// </summary>
    private async Task ApplyAsync()
    {
        await _lock.WaitAsync();
        try
        {
            if (!_started)
            {
                return;
            }

            var section = _settings.Current;

            (string PortName, int BaudRate, int? TcpListenPort, string TcpBindAddress)? wanted = null;
            SerialPortOptions? options = null;
            if (section is not null
                && section.EnableCashDesk
                && CashDeskLinkOptions.TryCreate(section, out options, out var error) == false)
            {
                _logger.LogError("Каса увімкнена, але налаштування хибні: {Error}", error);
            }
            else if (section is not null && section.EnableCashDesk)
            {
                // For TCP the key holds no port name, so whatever PortName the options carry does
                // not affect the comparison.
                wanted = (options!.TcpListenPort is null ? options.PortName : null!, options.BaudRate, options.TcpListenPort, options.TcpBindAddress);
            }

            // Compares the nullable tuples by value. Unchanged settings, or a disabled desk while
            // nothing runs, leave the bridge untouched.
            if (Equals(wanted, _active))
            {
                return;
            }

            // An enabled but invalid configuration also reaches this point with wanted null, so a
            // running bridge is stopped.
            await StopBridgeAsync();

            if (wanted is null)
            {
                return;
            }

            await StartBridgeAsync(options!, wanted.Value);
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task StartBridgeAsync(
        SerialPortOptions options,
        (string PortName, int BaudRate, int? TcpListenPort, string TcpBindAddress) key)
    {
        // Прогрів ставимо до відкриття лінка.
        (_service as IStartupWarmup)?.WarmUp();

        SerialPortListener listener = new(options, _loggerFactory.CreateLogger<SerialPortListener>());
        CashDeskBridge bridge = new(_service, listener, _loggerFactory.CreateLogger<CashDeskBridge>());

        // Коли лінк не відкрився, міст одразу згортається.
        try
        {
            await bridge.OpenConnection();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Не вдалося запустити міст до каси ({Link})", Describe(options));
            await bridge.DisposeAsync();
            // _active stays null after a failed open, so the next ApplyAsync with the same
            // settings tries again.
            return;
        }

        _bridge = bridge;
        _active = key;
        _logger.LogInformation("Міст до каси запущено ({Link})", Describe(options));
    }

    private async Task StopBridgeAsync()
    {
        CashDeskBridge? bridge = _bridge;
        if (bridge is null)
        {
            return;
        }

        // State is cleared before closing. Even if closing throws, the service counts as stopped
        // and a later apply can start afresh.
        _bridge = null;
        _active = null;

        try
        {
            await bridge.CloseConnection();
            await bridge.DisposeAsync();
            _logger.LogInformation("Міст до каси зупинено");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка під час зупинки мосту до каси");
        }
    }

    private static string Describe(SerialPortOptions options) => options.TcpListenPort is { } port
        ? $"TCP {options.TcpBindAddress}:{port}"
        : $"{options.PortName} @ {options.BaudRate}";

    /// <summary>
    /// Disposes only the lock; the bridge itself is closed by StopAsync.
    /// </summary>
    public void Dispose() => _lock.Dispose();
}
