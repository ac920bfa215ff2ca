/*
 * Deletes a list of services and the rows tied to them through a series of bulk deletes.
 * ExecuteDeleteAsync sends each delete straight to the database without loading entities. Media is
 * found through the service parameters, so it is deleted first, and the service rows are deleted
 * last.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Galdelin.Kiosk.Data.Handlers.Objects;
using Galdelin.Kiosk.Modules.SettingsConfig;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public partial class ServicesRepository : BaseRepository, IServicesRepository, IDBServices
    {
        /// <summary>
        /// An empty list matches no rows, so only the final cleanup of unused name translations
        /// changes anything.
        /// </summary>
        public async Task DeleteServices(List<int> ids, CancellationToken cancellationToken)
        {
            // Each call gets a fresh context, which is disposed when the method returns.
            using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

            // Content goes only if a type 3 parameter of a deleted service holds its id in
            // NumberValue, no type 3 parameter of another service holds it, and none of the four
            // button image slots points to it. For example, content 7 used by deleted service 1
            // and kept service 2 stays. This must run before the parameters are deleted below.
            await context.Content.Where(m =>
                context.ServiceParams
                    .Where(sp => ids.Contains(sp.ServiceId) && sp.TypeId == 3 && sp.NumberValue != null)
                    .Select(sp => sp.NumberValue)
                    .Contains((decimal?)m.Id)
                && !context.ServiceParams
                    .Where(sp => !ids.Contains(sp.ServiceId) && sp.TypeId == 3 && sp.NumberValue != null)
                    .Select(sp => sp.NumberValue)
                    .Contains((decimal?)m.Id)
                && !context.Buttons
                    .Where(sb => sb.UnivarsalImage != null)
                    .Select(sb => sb.UnivarsalImageId)
                    .Contains((int?)m.Id)
                && !context.Buttons
                    .Where(sb => sb.Image != null)
                    .Select(sb => sb.ImageId)
                    .Contains((int?)m.Id)
                && !context.Buttons
                    .Where(sb => sb.NormalImage != null)
                    .Select(sb => sb.NormalImageId)
                    .Contains((int?)m.Id)
                && !context.Buttons
                    .Where(sb => sb.HotImage != null)
                    .Select(sb => sb.HotImage.Id)
                    .Contains(m.Id)
            ).ExecuteDeleteAsync(cancellationToken);

            await context.Translations.Where(x => ids.Contains(x.ServiceId.Value)).ExecuteDeleteAsync(cancellationToken);
            await context.ServiceParams.Where(x => ids.Contains(x.ServiceId)).ExecuteDeleteAsync(cancellationToken);
            await context.Commissions.Where(x => ids.Contains(x.ServiceId)).ExecuteDeleteAsync(cancellationToken);
            // Services go after the translations, parameters and commissions keyed by their id.
            await context.Services.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);
            // Runs last so it also catches name translations left unused by the deletes above.
            await _translationsRepository.DeleteUnusedNameTranslationsAsync(cancellationToken);
        }
    }
}
