using System.Threading.Tasks;

namespace Galdelin.Kiosk.Common.Interfaces.Providers;

/// <summary>
/// Координатор для безопасного завершения приложения.
/// </summary>
public interface IAppShutdownCoordinator
{
    /// <summary>
    /// Инициирует безопасное завершение приложения. Использует таймер, чтобы остановка вызвалась именно во время уху.
    /// </summary>
    /// <param name="triggerUiAction">Действие для запуска завершения из контекста UI потока</param>
    /// <param name="fallbackAction">Запасное действие, если UI поток не ответил</param>
    /// <param name="delay">Время ожидания перед выполнением действия</param>
    void InitiateShutdown(
        Action triggerUiAction,
        Action fallbackAction,
        TimeSpan delay);
    
    /// <summary>
    /// Выполняет остановку приложения с таймаутом
    /// </summary>
    Task ExecuteStopAsync(Func<Task> stopAction);
}
