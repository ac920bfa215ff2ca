namespace Interfaces.Authorizer
{
    /// <summary>
    /// Интерфейс для реализации запущенной блокировки
    /// </summary>
    public interface ILock: IAuthorizeEvent
    {
        /// <summary>
        /// Номер блокировки
        /// </summary>
        int LockNumber { get; }

        /// <summary>
        /// Время окончания блокировки
        /// </summary>
        DateTime TimeLockedTo { get; }
    }
}
