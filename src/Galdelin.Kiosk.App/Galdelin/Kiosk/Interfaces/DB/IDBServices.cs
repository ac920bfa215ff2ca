using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Model.Services;
using Service = Galdelin.Kiosk.Data.Model.Services.Service;
using Garvifen.BusinessObjects.Service;

namespace Galdelin.Kiosk.Interfaces.DB;

/// <summary>
/// Интерфейс для работы с услугами
/// </summary>
public interface IDBServices
{
    /// <summary>
    /// Удалить услу
    /// </summary>
    /// <param name="ids">Набор идентификаторов</param>
    /// <param name="cancellationToken"></param>
    Task DeleteAsync(List<int> ids, CancellationToken cancellationToken);
    /// <summary>
    /// Асинхронно удалить услугу
    /// </summary>
    /// <param name="serviceId">идентификатор услуги</param>
    Task DeleteAsync(int serviceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Получить список услуг
    /// </summary>
    /// <returns></returns>
    IQueryable<Service> Get();
    /// <summary>
    /// Асинхронно получить список услуг с указанной функци, для поиска
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="queryAction"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    Task<TResult> GetAsync<TResult>(Func<IQueryable<Service>, CancellationToken, Task<TResult>> queryAction,
        CancellationToken token = default); 
    
    /// <summary>
    /// Получить сокращенный список услуг (только Id, Name, Icon, Visible, InactiveType)
    /// </summary>
    /// <param name="buttonId">FK Категории услуг</param>
    /// <param name="filterInvisible">Если true, то будут выведены только услуги с признаком Visible=true. Если false - все услуги</param>
    /// <returns></returns>
    Task<List<Service>> GetBriefServiceListAsync(int buttonId, bool filterInvisible = true, CancellationToken token = default);
    /// <summary>
    /// Асинхронно получить набор услуг по идентификатору кнопки
    /// </summary>
    /// <param name="buttonId"></param>
    /// <param name="cancellationToken"></param>
    /// <param name="filterInvisible">Filter invisible?</param>
    /// <returns></returns>
    Task<List<Service>> GetByButtonIdAsync(int? buttonId, CancellationToken cancellationToken, 
        bool filterInvisible = true);
    /// <summary>
    /// Асинхронно получить сервис по номеру карты
    /// </summary>
    /// <param name="bin">номер карты</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<Service> GetByCardBinAsync(string bin, CancellationToken cancellationToken);
    /// <summary>
    /// Асинхронно получить услугу по идентификатору
    /// </summary>
    /// <param name="serviceId">идентификатор услуги</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<Service> GetByIdAsync(int serviceId, CancellationToken cancellationToken);
    /// <summary>
    /// Асинхронно получить услугу по идентификатору позиции
    /// </summary>
    /// <param name="identityValue">идентификатор позиции</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<Service> GetByIdentityAsync(string identityValue, CancellationToken cancellationToken);
    /// <summary>
    /// Асинхронно получить список услуг по идентификаторам
    /// </summary>
    /// <param name="serviceIds">массив идентификаторов услуг</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<List<Service>> GetByIdsAsync(int[] serviceIds, CancellationToken cancellationToken);
    /// <summary>
    /// Получить список имеющихся услуг
    /// </summary>
    /// <returns></returns>
    IDictionary<int, string> GetExistingServices();
    /// <summary>
    /// Асинхронно получить список имеющихся услуг
    /// </summary>
    /// <returns></returns>
    Task<IDictionary<int, string>> GetExistingServicesAsync(CancellationToken token = default);
    /// <summary>
    /// Асинхронно получить данные для платежей
    /// </summary>
    /// <returns></returns>
    Task<IDictionary<int, IClienveldeNixParam[]>> GetServiceDataDictionaryAsync(CancellationToken token = default);
    /// <summary>
    /// Асинхронно получить список услуг с тех. перерывом
    /// </summary>
    /// <returns></returns>
    Task<HashSet<int>> GetServicesInTechnicalBreakAsync(CancellationToken token = default);
    /// <summary>
    /// Асинхронно проверить, имеется ли услуга с переданным идентификатором позиции
    /// </summary>
    /// <param name="identityValue">идентификатор позиции</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> HasServiceIdentityAsync(string identityValue, CancellationToken cancellationToken);
    /// <summary>
    /// Асинхронно получить услугу по BIN номеру карты
    /// </summary>
    /// <param name="cardNumber">Номер карты</param>
    /// <param name="withoutPayMethod"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    Task<Service> ServiceByCardNumberBINAsync(string cardNumber, int withoutPayMethod = 0,
        CancellationToken token = default);
    /// <summary>
    /// Асинхронно обновить настройки услуг
    /// </summary>
    /// <param name="services">Набор услуг</param>
    /// <param name="cancellationToken"></param>
    Task UpdateAsync(List<Service> services, CancellationToken cancellationToken);
    /// <summary>
    /// Обновить услуги с тех перерывом
    /// </summary>
    /// <param name="servicesTechnicalBreak">Услуги с тех перерывом</param>
    /// <returns></returns>
    Task UpdateServicesInTechnicalBrakeAsync(IEnumerable<ServiceTechnicalBreak> servicesTechnicalBreak,
        CancellationToken token = default);
}
