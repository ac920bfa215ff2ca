/*
 * Base for authorization events such as ILock and IUnlock: an activity flag and the time the event
 * occurred.
 */
namespace Interfaces.Authorizer
{
    /// <summary>
    /// Интерфейс для авторизации
    /// </summary>
    public interface IAuthorizeEvent
    {
        /// <summary>
        /// Показывает, является ли событие активным (например для отключыния, истекло ли время блокировки)
        /// </summary>
        bool IsActive
        {
            get;
        }
        /// <summary>
        /// Время возникновения события
        /// </summary>
        DateTime TimeOccurred
        {
            // Occurrence time; ILock and IUnlock each add their own end time.
            get;
        }
    }
}
