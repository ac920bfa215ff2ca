/*
 * Runs a background loop that every ten seconds pushes locally changed to-dos to the server and
 * pulls new or updated ones into the local database. Both directions run in parallel and share one
 * gate, _nextConnectDate. A failure moves the gate ten seconds or a minute ahead, and only a pass
 * where both succeed moves it a full hour ahead. The host starts and stops the loop through
 * StartAsync and StopAsync, which call Initialize and Uninitialize. ForceSendToDosToServerAsync
 * opens the gate and runs one pass at once.
 */
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Interfaces;
using Interfaces.DB;
using Interfaces.KioskToDo;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;
using System.ServiceModel;

namespace Galdelin.Kiosk.ToDo.Sender;

public class ToDoSender(
    ILogger<ToDoSender> logger,
    IDBToDos dBToDos,
    IKioskToDoApiClient kioskToDoApiClient,
    INetworkDeviceManager networkDeviceManager
    ) : IToDoSender, IInitializable, IHostedService
{
    private CancellationTokenSource _cts = new();
    private Task? _senderTask;
    /// <summary>
    /// No server call is made before this time; its default value lets the first pass through.
    /// </summary>
    private DateTime _nextConnectDate;

    private readonly SemaphoreSlim _sendLock = new(1, 1);

    private readonly TimeSpan _sendInterval = TimeSpan.FromHours(1);
    private readonly TimeSpan _senderEventInterval = TimeSpan.FromSeconds(10);

    protected ILogger<ToDoSender> Logger { get; init; } = logger;
    protected IDBToDos ToDoDBManager { get; init; } = dBToDos;
    protected IKioskToDoApiClient KioskToDoApiClient { get; init; } = kioskToDoApiClient;
    protected INetworkDeviceManager NetworkDeviceManager { get; init; } = networkDeviceManager;

    public InitializePriority InitPriority => InitializePriority.Last;

    public bool IsInitialized { get; private set; }

    protected CancellationToken Token => _cts.Token;

    public bool Initialize(CancellationToken token = default)
    {
        Logger.LogInformation($"Ініціалізація модуля {nameof(ToDoSender)}...");
        // Calling Initialize again stops the running loop first, so each instance runs at most one
        // loop.
        if (IsInitialized)
        {
            Logger.LogInformation($"Модуль {nameof(ToDoSender)} вже було ініціалізовано.");
            Uninitialize(token);
        }
        try
        {
            _cts = new CancellationTokenSource();

            // The loop gets the token of the source just created, so Uninitialize cancels exactly
            // this loop.
            _senderTask = Task.Run(() => ToDoSenderLoopAsync(Token), Token);
        }
        catch (Exception e)
        {
            Logger.LogError(e.Message);
        }
        IsInitialized = true;
        Logger.LogInformation("Ініціалізація модуля виконана");
        return true;
    }

    public void Uninitialize(CancellationToken token = default)
    {
        Logger.LogInformation($"Деініціалізація модуля {nameof(ToDoSender)}...");
        try
        {
            if (IsInitialized)
            {
                // Cancelling makes the loop's Task.Delay throw; when that surfaces from Wait as an
                // AggregateException it is ignored, and the source is disposed only after the loop
                // has ended.
                _cts.Cancel();

                try
                {
                    _senderTask?.Wait(token);
                }
                catch (AggregateException) { }

                _cts.Dispose();

                IsInitialized = false;

                Logger.LogInformation($"Деініціалізація модуля {nameof(ToDoSender)} виконана.");
            }
            else
            {
                Logger.LogInformation($"Модуль {nameof(ToDoSender)} не був ініціалізований");
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e.Message);
        }
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        Initialize(cancellationToken);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        Uninitialize(cancellationToken);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Errors in a pass are logged and the loop keeps going; cancellation ends it either at the
    /// while check or by Task.Delay throwing.
    /// </summary>
    private async Task ToDoSenderLoopAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                await _sendLock.WaitAsync(token);
                try
                {
                    await SendAllAsync(token);
                }
                finally
                {
                    _sendLock.Release();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Помилка в циклі відправки");
            }
            await Task.Delay(TimeSpan.FromSeconds(10), token);
        }
    }

    public async Task StartAsync()
    {
        _nextConnectDate = DateTime.Now;
        Logger.LogInformation($"{nameof(ToDoSender)} started...");
        while (!_cts.Token.IsCancellationRequested)
        {
            try
            {
                await _sendLock.WaitAsync(_cts.Token);
                try
                {
                    await SendAllAsync(_cts.Token);
                }
                finally
                {
                    _sendLock.Release();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Помилка в циклі відправки");
            }
            await Task.Delay(_senderEventInterval, _cts.Token);
        }
    }

    public void Stop()
    {
        _cts.Cancel();
    }

    private async Task SendAllAsync(CancellationToken token)
    {
        // Each direction reports success as a bool, and a direction skipped by the gate counts as
        // a failure, so the hour-long wait is set only when both actually ran and succeeded.
        bool[] results = await Task.WhenAll(
            ExecuteAsync(SendToDosAsync, token),
            ExecuteAsync(UpdateToDoListAsync, token));

        if (results.All(x => x))
            _nextConnectDate = DateTime.Now + _sendInterval;
    }

    private async Task<bool> ExecuteAsync(
        Func<CancellationToken, Task> sendAction,
        CancellationToken token)
    {
        // Each direction checks the gate on its own; because they run in parallel, one can fail
        // while the other still runs, and whichever failure comes later overwrites the gate.
        if (!NetworkDeviceManager.IsConnected || _nextConnectDate > DateTime.Now)
            return false;
        try
        {
            await sendAction(token);
            return true;
        }
        catch (StatusCodeException e)
        {
            Logger.LogError(e.Message);
            _nextConnectDate = DateTime.Now.AddMinutes(1);
            return false;
        }
        catch (CommunicationException e)
        {
            Logger.LogError(e.InnerException, "Отправка данных неуспешна, повтор через 10 секунд");
            _nextConnectDate = DateTime.Now.AddSeconds(10);
            return false;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex.Message);
            _nextConnectDate = DateTime.Now.AddMinutes(1);
            return false;
        }
    }

    public async Task SendToDosAsync(CancellationToken token)
    {
        List<Garvifen.BusinessObjects.KioskToDo.ShortKioskToDoItem> itemsToSend = await ToDoDBManager.GetToDosToSendAsync(token);
        // Having nothing to send counts as success for this direction.
        if (itemsToSend.Count == 0) return;

        UpdateToDosRequest request = new UpdateToDosRequest { Items = itemsToSend };

        await KioskToDoApiClient.SentToDosAsync(request, token);

        // Items are marked as sent only after the server call returns, so if the call fails, they
        // are all sent again on the next pass.
        foreach (Garvifen.BusinessObjects.KioskToDo.ShortKioskToDoItem item in itemsToSend)
            await ToDoDBManager.MarkKioskToDoAsSentAsync(item.ToDoId, token);
    }

    public async Task UpdateToDoListAsync(CancellationToken token)
    {
        // The request carries the ids the kiosk already holds as active; every returned item is
        // upserted, and a null or empty reply leaves the database unchanged.
        List<long> ids = await ToDoDBManager.GetActiveKioskToDoIdsAsync(token);

        GetToDoRequest request = new()
        {
            AvailiablesToDos = ids
        };

        List<Garvifen.BusinessObjects.KioskToDo.KioskToDoItem>? items = await KioskToDoApiClient.GetKioskToDoItemsAsync(request, token);

        if (items is null || items.Count == 0)
            return;

        foreach (Garvifen.BusinessObjects.KioskToDo.KioskToDoItem item in items)
            await ToDoDBManager.UpsertKioskToDoAsync(item, token);
    }

    public async Task ForceSendToDosToServerAsync(CancellationToken token = default)
    {
        // Opening the gate lets both directions run now even during an hour-long wait;
        // ExecuteAsync catches server errors, and nothing runs while the network is disconnected.
        await _sendLock.WaitAsync(token);
        try
        {
            _nextConnectDate = DateTime.Now;
            Logger.LogInformation($"Force send to dos to server...");
            await SendAllAsync(token);
        }
        finally
        {
            _sendLock.Release();
        }
    }
}
