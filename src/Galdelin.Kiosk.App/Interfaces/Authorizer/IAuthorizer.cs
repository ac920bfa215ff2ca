namespace Interfaces.Authorizer;

/// <summary>
/// Интерфейс для авторизации в приложении
/// </summary>
public interface IAuthorizer
{
    /// <summary>
    /// Событие начала блокировки приложения
    /// </summary>
    event EventHandler LockStarted;
    
    /// <summary>
    /// Событие завершения блокировки приложения
    /// </summary>
    event EventHandler LockReleased;
    
    /// <summary>
    /// Признак разрешения работы (true - разлокировано, false - заблокировано)
    /// </summary>
    bool IsUnlocked { get; }
    
    /// <summary>
    /// Пробует выполнить действия, выполнение которых требует авторизации.
    /// </summary>
    /// <param name="action">Дейтствия, к выполнению которых нужна авторизация</param>
    /// <param name="login">Логин для выполнения авторизации</param>
    /// <returns></returns>
    bool Login(Func<bool> action, string login = null);
    
    /// <summary>
    /// Время до которого действует блокировка
    /// </summary>
    DateTime BlockedTo { get; }
    
    /// <summary>
    /// Сообщение, полученное от сервера о блокировке приложения
    /// </summary>
    string LockedMessage { get; }

    /// <summary>
    /// Признак, заблокировано ли использование заданного логина
    /// </summary>
    /// <returns></returns>
    public bool IsLoginLocked();

    /// <summary>
    /// Получить количество неудачных попыток авторизации
    /// </summary>
    /// <returns></returns>
    public int GetFailedAttempts();
    
    /// <summary>
    /// Пробует выполнить авторизованное действие асинхронно.
    /// </summary>
    /// <param name="action">Действие с требованием авторизации</param>
    /// <param name="login">Логин для авторизации</param>
    /// <param name="cancellationToken">Токен отмены</param>
    /// <returns></returns>
    public Task<bool> LoginAsync(Func<Task<bool>> action, string login = null, CancellationToken cancellationToken = default);
}
