/*
 * Contract for the service catalogue. It looks up an extra service by phone number or card number,
 * lists extra services or the services of a page, and answers whether a service or a button is
 * free. It also holds per-service payment parameters and has its own load, reload and unload
 * steps.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Model.Services;

namespace Interfaces
{
    public interface IServiceDictionary : IServiceParametersProvider,  ILoader
    {
        /// <summary>
        /// Both lookups return a nullable Service, so callers must handle no match; isExactCode
        /// defaults to false and needAddAmount to null.
        /// </summary>
        Task<Service?> FindMobileAdditionalServiceAsync(string phoneNumber, bool isExactCode = false, decimal? needAddAmount = null, CancellationToken token = default);
        Task<Service?> FindCreditCardAdditionalServiceByCardNumberAsync(string cardNumber, decimal? needAddAmount = null, CancellationToken token = default);
        Task<IEnumerable<Service>> AdditionalServicesAsync(CancellationToken token = default);
        Task<Service?> GetDefaultCashToCardAdditionalServiceAsync(CancellationToken token = default);
        public IDictionary<int, IClienveldeNixParam[]>? Data { set; get; }
        Task ReloadAsync(CancellationToken token = default);
        Task LoadAsync(CancellationToken token = default);
        void Unload();
        /// <summary>
        /// Both checks are synchronous; one takes a service id and the other a button id, so the
        /// two ids must not be swapped.
        /// </summary>
        bool CheckIfTheServiceIsFree(int srviceId);
        bool CheckIfTheServiceButtonIsFree(int buttonId);
        Task<IEnumerable<Service>> GetServicesByPageAsync(string page, CancellationToken token = default);
    }
}
