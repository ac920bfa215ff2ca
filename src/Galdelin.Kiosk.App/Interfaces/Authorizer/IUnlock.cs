namespace Interfaces.Authorizer
{
    /// <summary>
    /// Интерфейс разблокировки
    /// </summary>
    public interface IUnlock: IAuthorizeEvent
    {
        /// <summary>
        /// Продолжительность в минутах
        /// </summary>
        int DurationInMinutes { get; }
        /// <summary>
        /// Время окончания блокировки
        /// </summary>
        DateTime TimeUnlockedTo { get; }
    }
}
