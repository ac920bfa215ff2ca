/*
 * A hosted service, started and stopped by the host, that controls the kiosk. It exposes whether
 * payments may be received, a server message, time updates, forced command fetch, command
 * cancellation, and setting the system time. Subscribers learn about changes through events for
 * enabling and disabling payments, and for updated properties, playlist, services, buttons, users,
 * languages, statistics types and service parameters.
 */
using Interfaces.Event;
using Microsoft.Extensions.Hosting;

namespace Interfaces
{
    /// <summary>
    /// Интерфейс для управления киоском
    /// </summary>
    public interface IRemoteController : IHostedService
    {
        /// <summary>
        /// Readable and writable server message text; most other members are read-only.
        /// </summary>
        string ServerMessage { get; set; }
        /// <summary>
        /// Разрешение приема платежей?
        /// </summary>
        bool ReceivePaymentsEnabled { get; }
        /// <summary>
        /// Updates time without returning a result; SyncUpdateTime below takes a
        /// RunWorkerCompletedEventHandler callback instead.
        /// </summary>
        void UpdateTime();
        /// <param name="callback"></param>
        void SyncUpdateTime(System.ComponentModel.RunWorkerCompletedEventHandler callback);
        /// <summary>
        /// Принудительно получить комманду
        /// </summary>
        void ForceCommandFetch();

        /// <summary>
        /// Установить системное время
        /// </summary>
        /// <param name="time">Время</param>
        /// <param name="timeChangeForDelayStart"></param>
        void SetSystemTime(DateTime time, bool timeChangeForDelayStart = false);
        /// <summary>
        /// Асинхронно отменить выполнение комманды
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userLogin"></param>
        /// <returns></returns>
        Task<bool> CancelCommandAsync(int? userId, string userLogin);

        /// <summary>
        /// Запрет приемы платежей
        /// </summary>
        event EventHandler DisableReceivePayments;
        /// <summary>
        /// Разрешен прием платежей
        /// </summary>
        event EventHandler EnableReceivePayments;
        /// <summary>
        /// Настройки киоска обновлены
        /// </summary>
        event EventHandler KioskPropertiesUpdated;
        /// <summary>
        /// Обновлен плейлист
        /// </summary>
        event EventHandler PlayListUpdated;
        /// <summary>
        /// Обновлен список услуг
        /// </summary>
        event EventHandler<ServiceUpdateEventArgs> ServicesUpdated;
        /// <summary>
        /// These notifications use a plain EventHandler with no payload, unlike ServicesUpdated,
        /// which carries ServiceUpdateEventArgs.
        /// </summary>
        event EventHandler ButtonsInfoUpdated;
        event EventHandler ButtonsTypeUpdated;
        event EventHandler UsersUpdated;
        event EventHandler LanguagesUpdated;
        event EventHandler StatisticsTypeUpdated;
        event EventHandler ServiceParamsUpdated;
    }
}
