/*
 * Keeps the record of services on technical break in step with an incoming list. The current set
 * is read once through Mediator and cached, and an update request is sent only when the incoming
 * ids differ from that set.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Services.Implementations.Base;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Service;

namespace Galdelin.Kiosk.Services.Implementations
{
    internal class TechnicalBreakService(
        ILogger<TechnicalBreakService> logger,
        IServiceProvider serviceProvider,
        IMediator mediator) :
        BaseService(logger, serviceProvider),
        ITechnicalBreakService
    {
        private HashSet<int>? _servicesInTechnicalBreak;
        /// <summary>
        /// Because of ??=, a null result is not cached, so the request is sent again on the next
        /// read.
        /// </summary>
        public HashSet<int>? ServicesInTechnicalBrake => _servicesInTechnicalBreak ??= Mediator
            .Send<HashSet<int>>(new GetServicesInTechnicalBrakeRequest()).WaitTask();

        public async Task SetServiceInTechnicalBreaksAsync(IEnumerable<ServiceTechnicalBreak>? technicalBreaksServices,
            CancellationToken token = default)
        {

            try
            {
                // Якщо є зміни то ми їх оновлюємо в базі.
                if (ServicesInTechnicalBrake?.Any() == true && technicalBreaksServices?.Any() != true
                  || technicalBreaksServices?.Any() == true && !technicalBreaksServices.Select(x => x.ServiceId).SequenceEqual(ServicesInTechnicalBrake ?? []))
                {

                    await Mediator.Send(new UpdateServicesInTechnicalBrakeRequest(technicalBreaksServices ?? []), token);
                    // A null incoming list leaves the field null, so the next property read
                    // fetches the set again.
                    _servicesInTechnicalBreak = technicalBreaksServices?.Select(x => x.ServiceId).ToHashSet();
                }




            }
            catch (Exception ex)
            {

                // Any exception, cancellation included, is logged and swallowed. Since the field
                // is assigned only after Send succeeds, the cache keeps its old value.
                Logger.LogError("Не вдалося оновити сервіси в технічній перерві.");
                Logger.LogError(ex, ex.Message);
            }





        }
    }
}
