using Garvifen.BusinessObjects.Watchdog;
using Garvifen.BusinessObjects.WatchDog;

namespace Galdelin.Kiosk.Interfaces.Network.Clients;

/// <summary>
/// Interface для Клиента АПИ Сторожевого таймера
/// </summary>
public interface IWatchdogApiClient
{
    /// <summary>
    /// Запросить количество комманд доступных для выполнения (Сторожевой таймер)
    /// </summary>
    /// <param name="cancellationToken">Токен завершения</param>
    Task<WatchDogCommandCount> GetWatchDogCommandsCountToExecuteAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Запросить доступные комманды для выполнения (Сторожевой таймер)
    /// </summary>
    /// <param name="cancellationToken">Токен завершения</param>
    Task<List<WatchDogCommand>> GetWatchDogCommandsToExecute(CancellationToken cancellationToken = default);

    /// <summary>
    /// Запросить команду на выполнение (Сторожевой таймер)
    /// </summary>
    /// <param name="cancellationToken">Токен завершения</param>
    /// <returns></returns>
    Task<WatchDogCommand> GetWatchDogCommandToExecuteAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Отправить журнал событий (Сторожевой таймер)
    /// </summary>
    /// <param name="eventLog">лог</param>
    /// <param name="cancellationToken">Токен завершения</param>
    Task<bool> SendEventLogAsync(WatchdogEventLog eventLog, CancellationToken cancellationToken = default);

    /// <summary>
    /// Отправить информацию lastsense (Сторожевой таймер)
    /// </summary>
    /// <param name="info">Информация для отправки</param>
    /// <param name="cancellationToken">Токен завершения</param>
    Task SendInfoAsync(WatchDogInfo info, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Отправить файл логов (архив).
    /// </summary>
    /// <param name="watchDogCommandId">Id команды</param>
    /// <param name="data">Данные файла</param>
    /// <param name="cancellationToken">Токен завершения</param>
    Task SendLogsAsync(long watchDogCommandId, string fileName, byte[] data, CancellationToken cancellationToken = default);


    /// <summary>
    /// Отправить устройству статус комманды (Сторожевой таймер)
    /// </summary>
    /// <param name="command">Команда для отправки результата</param>
    /// <param name="cancellationToken">Токен завершения</param>
    Task SetWatchDogCommandStatusAsync(WatchDogCommand command, CancellationToken cancellationToken = default);
}
