/*
 * Removes a service and its dependent rows through a sequence of bulk delete statements issued on
 * one context. First it deletes content that is referenced only by this service's parameters and
 * by no button image. It then deletes the service's translations, parameters, commissions and the
 * service row. Finally it hands off to the translations repository for cleanup.
 */
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    /// <summary>
    /// The Repository class for handling DB queries to get and action services data.
    /// </summary>
    public partial class ServicesRepository : BaseRepository, IServicesRepository, IDBServices
    {
        public async Task DeleteService(int serviceId, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
            // This must run before the parameter delete below, because it finds candidate content
            // through this service's TypeId 3 parameters, whose number values hold content ids.
            // Deleting those parameters first would leave nothing to match. Content whose id
            // appears in another service's such parameter, or in any button image, is kept.
            await context.Content.Where(m =>
                    context.ServiceParams.Where(sp => sp.ServiceId == serviceId && sp.TypeId == 3 && sp.NumberValue != null).Select(sp => sp.NumberValue).Contains((decimal?)m.Id)
                    && !context.ServiceParams.Where(sp => sp.ServiceId != serviceId && sp.TypeId == 3 && sp.NumberValue != null).Select(sp => sp.NumberValue).Contains((decimal?)m.Id)
                    && !context.Buttons.Where(sb => sb.UnivarsalImage != null).Select(sb => sb.UnivarsalImageId).Contains((int?)m.Id)
                    && !context.Buttons.Where(sb => sb.Image != null).Select(sb => sb.ImageId).Contains((int?)m.Id)
                    && !context.Buttons.Where(sb => sb.NormalImage != null).Select(sb => sb.NormalImageId).Contains((int?)m.Id)
                    && !context.Buttons.Where(sb => sb.HotImage != null).Select(sb => sb.HotImage.Id).Contains(m.Id))
                .ExecuteDeleteAsync(cancellationToken);
            await context.Translations.Where(x => x.ServiceId == serviceId).ExecuteDeleteAsync(cancellationToken);
            await context.ServiceParams.Where(x => x.ServiceId == serviceId).ExecuteDeleteAsync(cancellationToken);
            await context.Commissions.Where(x => x.ServiceId == serviceId).ExecuteDeleteAsync(cancellationToken);
            await context.Services.Where(x => x.Id == serviceId).ExecuteDeleteAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);
            // This runs last so that name translations referenced only by the removed service are
            // seen as unused.
            await _translationsRepository.DeleteUnusedNameTranslationsAsync(cancellationToken);
        }
    }
}
