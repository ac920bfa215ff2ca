/*
 * Probes the hardware once, either through Initialize or at host start through StartAsync. If the
 * builder reports the device enabled, it opens the device with a ping, runs the check on success
 * and writes the outcome to Device.IsFound. Both paths close the device in a finally block, so it
 * is not left open after probing. Derived classes supply the open, search, check and close steps.
 */
using System;
using Microsoft.Extensions.Hosting;
using Garvifen.BusinessObjects.Enums;
using Interfaces.Device;
using Interfaces.Device.Builders;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceManager.SearchManagers;

/// <summary>
/// Базовый класс для поиска и инициализации устройств.
/// Реализует IHostedService для использования в .NET Generic Host.
/// </summary>
public abstract class DeviceSearchManager<T> : IHostedService, IDeviceSearchManager<T>, IDisposable
        where T : IDevice
{
    /// <summary>
    /// Device and IsBusy read straight through to this builder, and Uninitialize disposes it.
    /// </summary>
    private readonly IDeviceBuilder<T> _deviceBuilder;

    protected DeviceSearchManager(IDeviceBuilder<T> deviceBuilder)
    {
        _deviceBuilder = deviceBuilder;
    }

    #region Реализация IDeviceSearchManager<T>

    public InitializePriority InitPriority => InitializePriority.fuction;

    public bool IsInitialized { get; protected set; } = false;

    public T Device => _deviceBuilder.Device;

    public bool IsBusy => _deviceBuilder.IsBusy;

    /// <summary>Синхронна ініціалізація пристрою.</summary>
    public virtual bool Initialize()
    {
        try
        {
            // The && short-circuits, so a disabled device is never opened, CheckDevice is skipped
            // and IsFound becomes false.
            var found = _deviceBuilder.IsEnabled && Open(needPing: true);

            if (found)
                CheckDevice();

            // If CheckDevice throws, this assignment is skipped and IsFound keeps its previous
            // value, while Close still runs.
            Device.IsFound = found;
            return found;
        }
        finally
        {
            // Runs even when Open or CheckDevice throws, so Close is also reached for a device
            // that never opened.
            Close();
        }
    }

    /// <summary>Деініціалізація пристрою.</summary>
    public void Uninitialize()
    {
        Close();
        // Disposed after Close, so the device is closed before its builder is released.
        _deviceBuilder.Dispose();
    }

    public void Dispose()
    {
        try
        {
            // Any exception from Close is discarded so disposal never throws; unlike Uninitialize,
            // the builder is not disposed here.
            Close();
        }
        catch (Exception)
        {
        }
    }

    #endregion

    #region Реализация IHostedService

    /// <summary>
    /// Автоматическое обнаружение и инициализация устройства при запуске приложения.
    /// Устройство не открывается постоянно, а только проверяется наличие.
    /// Это исключает конфликты при динамическом подключении/отключении устройств.
    /// </summary>
    public virtual async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Same short-circuit as Initialize: a disabled device is never opened and ends with
            // IsFound false.
            bool opened =  _deviceBuilder.IsEnabled && await OpenAsync(needPing: true);

            if (opened)
                await CheckDeviceAsync(cancellationToken);

            Device.IsFound = opened;
        }
        finally
        {
            Close();
        }
    }

    /// <summary>
    /// Завершить работу устройства при остановке приложения.
    /// </summary>
    public virtual Task StopAsync(CancellationToken cancellationToken)
    {
        // Runs synchronously and returns a completed task, so stopping takes as long as Close and
        // the builder disposal.
        Uninitialize();
        return Task.CompletedTask;
    }

    #endregion

    #region Абстрактные методы

    /// <summary>Синхронное открытие устройства.</summary>
    /// <param name="needPing">Проверить связь с устройством после открытия (если поддерживается).</param>
    public abstract bool Open(bool needPing = false);

    /// <summary>Асинхронное открытие устройства.</summary>
    /// <param name="needPing">Проверить связь с устройством после открытия (если поддерживается).</param>
    /// <param name="token">Токен отмены операции.</param>
    public abstract Task<bool> OpenAsync(bool needPing = false, CancellationToken token = default);

    /// <summary>Синхронный поиск устройства.</summary>
    public abstract bool Search();

    /// <summary>Асинхронный поиск устройства.</summary>
    /// <param name="token">Токен отмены операции.</param>
    public abstract Task<bool> SearchAsync(CancellationToken token = default);

    /// <summary>Закрыть устройство и освободить ресурсы.</summary>
    public abstract void Close();

    /// <summary>Проверить состояние устройства после открытия.</summary>
    public abstract void CheckDevice();

    /// <summary> Проверить состояние устройства после открытия.</summary>
    public abstract Task CheckDeviceAsync(CancellationToken token = default);

    #endregion
}
