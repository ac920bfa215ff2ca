namespace Galdelin.Kiosk.Interfaces.UI.UserActivity;

/// <summary>
/// Интерфейс для отслеживания активности пользователей
/// </summary>
public interface IUserActivityService : IDisposable
{
    /// <summary>
    /// Время последней активности
    /// </summary>
    DateTime LastActivity { get; }

    /// <summary>
    /// Событие регистрации активности пользователя
    /// </summary>
    event Action<DateTime> OnActivity;
}
