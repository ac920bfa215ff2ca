/*
 * Collects lifecycle signals from the UI connection. The open and close notifications return
 * immediately, while OnHeartbeatSlow returns a Task the caller can await.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Health;

public interface IHealthService
{
    /// <summary>
    /// Вызывается при открытии Circuit(SignalR соединения). Фиксирует время подключения
    /// </summary>
    void CircuitOpened();

    /// <summary>
    /// Вызывается при закрытии Circuit (навигация, таймаут и т.п.). Фиксирует время последней активности
    /// </summary>
    void CircuitClosed();

    /// <summary>
    /// Вызывается когда heartbeat занял больше времени чем ожидалось. Коллекционирует метрики
    /// о производительности UI потока
    /// </summary>
    Task OnHeartbeatSlow();
}
