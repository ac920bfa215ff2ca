/*
 * Keeps the terminal's local catalogue of payable services in step with server data and answers
 * lookups over it. UpdateAsync sends each service's images, currency, provider, group and category
 * to their own repositories and detaches them. It then deletes the stored rows for the same
 * service ids, reinserts the services, restores commissions, name translations and group links,
 * and finally recomputes which groups are hidden. Each read opens its own short-lived context from
 * KioskDbContextFactory. Button ancestry is walked with recursive SQL over Buttons.ParentButtonId.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Data;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Data.Repository.Payments;
using CacheManager;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public partial class ServicesRepository : BaseRepository, IServicesRepository, IDBServices
    {
        /// <summary>
        /// Replaces the given services wholesale: related rows are saved first, then every stored
        /// row tied to these service ids is removed and the services are inserted again.
        /// </summary>
        public async Task UpdateAsync(List<Service> services, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            await _contentRepository.UpdateAsync(services
                .SelectMany(x => new[] {x.Image, x.TopImage, x.TopImageDisabled, x.IconForServiceInGroup, x.IconForServiceInGroupDisabled})
                .Where(x => x != null), cancellationToken);
            // Grouping by Id and keeping the first entry sends each currency once, so three
            // services sharing currency 5 produce a single currency record.
            await _currenciesRepository.UpdateAsync(services.Select(x => x.Currency).GroupBy(x => x.Id)
                .Select(x => x.First()).ToList(), cancellationToken);
            await _providersRepository.UpdateAsync(
                services.Select(x => x.Provider).GroupBy(x => x.Id).Select(x => x.First()).ToList(), cancellationToken);
            // Groups come from the services themselves, one per ServiceGroup.Id, and are marked
            // hidden only when every service in the group carries the Position.None flag.
            await _serviceGroupsRepository.UpdateAsync(services.GroupBy(s => s.ServiceGroup.Id)
                .Select(g => 
                {
                    var result = g.First().ServiceGroup;
                
                    if (g is { } serviceGroup && serviceGroup.Any() && serviceGroup.All(s => s.Position.HasFlag(Position.None)))
                    {
                        // This only ever sets hidden to true; the full recalculation at the end of
                        // UpdateAsync decides the final value for every group.
                        result.IsHidden = true;
                    }
                
                    return result;
                })
                .ToList(), cancellationToken);
            await _serviceCategoriesRepository.UpdateAsync(services.Select(x => x.ServiceCategory).GroupBy(x => x.Id)
                .Select(x => x.First()).ToList(), cancellationToken);

            // The group links are copied out here because the loop below clears
            // ServicesXServiceGroups on every service.
            var servXGroup = services.SelectMany(x => x.ServicesXServiceGroups).ToList();

            List<Commission> commissions = new();
            // Related objects are cleared so that AddRange later adds only the service rows (with
            // their ServiceParams, which stay attached) and does not insert again the images,
            // currencies, providers, groups and categories that their own repositories have
            // already stored.
            foreach (Service service in services)
            {
                service.Image = null;
                service.TopImage = null;
                service.TopImageDisabled = null;
                service.IconForServiceInGroup = null;
                service.IconForServiceInGroupDisabled = null;
                service.Currency = null;
                service.Provider = null;
                service.ServiceGroup = null;
                service.ServiceCategory = null;

                // Commissions are gathered into one list and saved through the commissions
                // repository instead of through the service graph.
                if (service.Commissions != null && service.Commissions.Count > 0)
                {
                    commissions.AddRange(service.Commissions);
                    service.Commissions = null;
                }

                service.ServicesXServiceGroups = null;
                service.ServicesXButtons = null;
            }

            var ids = services.Select(x => x.Id).ToList();

            // Rows that point at a service by ServiceId are deleted before the services
            // themselves. After this, none of these ids has params, translations or commissions
            // until they are written again below.
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
            await context.Commissions.Where(x => ids.Contains(x.ServiceId)).ExecuteDeleteAsync(cancellationToken);
            await context.ServiceParams.Where(x => ids.Contains(x.ServiceId)).ExecuteDeleteAsync(cancellationToken);
            await context.Translations.Where(x => x.ServiceId != null && ids.Contains(x.ServiceId.Value)).ExecuteDeleteAsync(cancellationToken);
            await context.Services.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync(cancellationToken);

            // Services are inserted again with the ids they arrived with, together with any
            // ServiceParams still attached.
            context.Services.AddRange(services);
            await context.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);

            // An empty list skips the call entirely.
            if (commissions.Any())
            {
                await _commissionsRepository.AddAsync(commissions, cancellationToken);
            }
            
            // Upsert translations for service names - batch everything
            await _translationsRepository.UpsertNameTranslationsAsync(
                services.Where(x => x.NameTranslations != null).SelectMany(x => x.NameTranslations), 
                cancellationToken);
            
            // Clean up orphaned translation records
            await _translationsRepository.DeleteUnusedNameTranslationsAsync(cancellationToken);
            
            // Group links captured earlier are written only after the services exist again.
            await _servicesXServiceGroupsRepository.UpdateAsync(servXGroup, cancellationToken);
            
            // Recomputes visibility over all groups, covering those whose services or child groups
            // changed in this update.
            await UpdateGroupsVisibilityAsync(cancellationToken);
        }

        /// <summary>
        /// This method updates the `IsHidden` property of `ServiceGroup` entities based on the visibility of their child `Service` entities and the child `ServiceGroup` entities.
        /// </summary>
        public async Task UpdateGroupsVisibilityAsync(CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // A single UPDATE over every group. A group stays visible only if it has a service
            // that lacks the Hidden flag (None is 0, a flag every position has). (The model has no
            // web-only flag and no nesting of groups.)
            await context.ServiceGroups.AsQueryable().ExecuteUpdateAsync(x => x.SetProperty(
                    p => p.IsHidden,
                    p =>
                        // there can not be invisible services in group ->
                        // ServiceGroups we need to make hidden 
                        !context.Services.Any(x => x.ServiceGroupId == p.Id
                                                  && !x.Position.HasFlag(Position.Hidden))),
                cancellationToken: cancellationToken);
        }

        public IDictionary<int, string> GetExistingServices()
        {
            using var context = KioskDbContextFactory.CreateDbContext();
            // Maps every stored service id to its Hash, without tracking.
            return context.Services.AsNoTracking().ToDictionary(x => x.Id, x => x.Hash);
        }

        public async Task<IDictionary<int, string>> GetExistingServicesAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Same map as GetExistingServices, built asynchronously.
            return await context.Services.AsNoTracking().ToDictionaryAsync(x => x.Id, x => x.Hash, token);
        }

        private static string HasNoFlag(string filedName, Position position)
        {
            return $"({filedName} IS NULL OR {filedName} & {(int)position} = 0)";
        }

        public async Task<IDictionary<int, IClienveldeNixParam[]>> GetServiceDataDictionaryAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Parameters are grouped per ServiceId, mapped to ClienveldeNixParam and passed
            // through GenerateTree, so each entry holds that service's parameter tree. Services
            // with no parameters get no key.
            var dataDictionary = await context
                .ServiceParams.AsNoTracking()
                .GroupBy(sp => sp.ServiceId)
                .ToDictionaryAsync(g => g.Key,
                    g => _mapper.Map<List<ClienveldeNixParam>>(g.ToArray()).GenerateTree().Cast<IClienveldeNixParam>().ToArray(),
                    token);

            return dataDictionary;
        }

        /// <summary>
        /// Results are marked DeepCacheable for 24 hours, so changes to buttons or services may not
        /// appear until the cached entry expires.
        /// </summary>
        [DeepCacheable(24, CacheUnit.Hours)]
        public async Task<List<Service>> GetBriefServiceListAsync(int buttonId, bool filterInvisible = true, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // The recursive query starts at buttonId and climbs through ParentButtonId. Button 12
            // with parent 4, whose parent is null, yields {12, 4}. The interpolated value is sent
            // as a parameter.
            var ids = await context.Database
                .SqlQuery<int>($"""
                                WITH RECURSIVE btn AS (
                        SELECT Id, ParentButtonId
                        FROM Buttons
                        WHERE Id = {buttonId}
                        UNION ALL
                        SELECT child.Id, child.ParentButtonId
                        FROM Buttons child
                        JOIN btn g ON child.Id = g.ParentButtonId
                    )
                    SELECT Id FROM btn
                """)
                .ToListAsync(token);
            
            // Takes services linked to the button or any of its ancestors, one row per link, so a
            // service linked to two buttons in the chain appears twice. With filterInvisible set,
            // services flagged Invisible or None are dropped.
            var list = await _mapper.ProjectTo<Service>(context.ServicesXButtons
                    .Where(x => ids.Contains(x.ButtonId))
                    .Select(x => x.Service)
                    .Where(x => !filterInvisible || !x.Position.HasFlag(Position.Invisible | Position.None)))
                .ToListAsync(token);

            return list;
        }

        public async Task<Dictionary<int, List<int>>> GetButtonIdsLevelsUpBatchAsync(
            IEnumerable<int> buttonIds, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // All ids travel as one comma-joined string parameter.
            var ids = string.Join(",", buttonIds); 
            // instr wraps both sides in commas, so for ids "4,12" button 12 matches ",12," and
            // button 1 does not. RootId carries each starting button up the chain. An empty input
            // matches nothing.
            var results = (await context.Database
                .SqlQuery<ButtonLevelResult>($@"
                    WITH RECURSIVE btn AS (
                        SELECT Id, ParentButtonId, Id AS RootId
                        FROM Buttons
                        WHERE instr(',' || {ids} || ',', ',' || Id || ',') > 0
                        UNION ALL
                        SELECT child.Id, child.ParentButtonId, g.RootId
                        FROM Buttons child
                        JOIN btn g ON child.Id = g.ParentButtonId
                    )
                    SELECT RootId AS ButtonId, Id
                    FROM btn
                ")
                .ToListAsync(token));

            // One entry per starting button found, listing that button and its ancestors. Ids with
            // no Buttons row get no key.
            return results
                .GroupBy(x => x.ButtonId)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(x => x.Id).ToList()
                );
        }
    
        public async Task<IEnumerable<int>> GetButtonIdsLevelsUpAsync(int buttonId, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Same upward walk as GetBriefServiceListAsync, returning the button's own id and all
            // ancestor ids.
            var ids = await context.Database
                .SqlQuery<int>($"""
                                WITH RECURSIVE btn AS (
                        SELECT Id, ParentButtonId
                        FROM Buttons
                        WHERE Id = {buttonId}
                        UNION ALL
                        SELECT child.Id, child.ParentButtonId
                        FROM Buttons child
                        JOIN btn g ON child.Id = g.ParentButtonId
                    )
                    SELECT Id FROM btn
                """)
                .ToListAsync(token);
            
            return ids;
        }
        
        /// <summary>
        /// Runs one query per parameter name and concatenates the results, so a service matching
        /// two names is returned twice.
        /// </summary>
        [DeepCacheable(24, CacheUnit.Hours)]
        public async Task<IEnumerable<Service>> GetServicesByPageParamName(List<string> paramNames,
            List<string>? selectButtonIdIfServiceEntryPageIsNot = null, int payMethodId = 0, bool includePayoutService = false, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Only one of the per-name queries runs on the shared context at any time.
            using var throttle = new SemaphoreSlim(1);
            
            var services = (await Task.WhenAll(paramNames.Select(async paramName =>
                {
                    await throttle.WaitAsync(token);
                    try
                    {
                        // A service qualifies when it has a parameter with this name. Its group
                        // must have at least one group link. With includePayoutService set, only
                        // the payout service passes. (The model has no pages on buttons, no service
                        // or group positions for such pages and no per-pay-method technical breaks
                        // to filter by.)
                        return await context.Services
                            .AsNoTracking()
                            // The cash desk checks the service's commissions for its payment method.
                            .Include(s => s.Commissions)
                            .AsSingleQuery()
                            .Where(s => s.ServiceParams != null &&
                                        s.ServiceParams.Any(x =>
                                            x.Name == paramName
                                            && s.ServiceGroup.ServicesXServiceGroups.Any()
                                            && (!includePayoutService || s.IsPayoutService == true)))
                            .ToArrayAsync(token);
                    }
                    finally
                    {
                        // Releasing in finally keeps a failed or cancelled query from holding the
                        // slot.
                        throttle.Release();
                    }
                })))
                .SelectMany(x => x)
                .ToArray();

            return services;
        }
        
        /// <summary>
        /// Returns the first service whose entry-page parameter is named by
        /// UniversalPaymentService, or null when none qualifies, using the default pay method 0.
        /// </summary>
        [DeepCacheable(24, CacheUnit.Hours)]
        public async Task<Galdelin.Kiosk.Data.Model.Services.Service?> GetUniversalServiceAsync(CancellationToken token = default)
            => (await GetServicesByPageParamName([UniversalPaymentService], token: token)).FirstOrDefault();

        /// <summary>
        /// Same lookup for the ArmyAssistanceService parameter name.
        /// </summary>
        public async Task<Service?> GetArmyAssistanceServiceAsync(CancellationToken token = default)
            => (await GetServicesByPageParamName([ArmyAssistanceService], token: token)).FirstOrDefault();

        /// <summary>
        /// Same lookup for the CashDeskService parameter name.
        /// </summary>
        public async Task<Service?> GetCashDeskServiceAsync(CancellationToken token = default)
            => (await GetServicesByPageParamName([CashDeskService], token: token)).FirstOrDefault();

        /// <summary>
        /// Reads the per-service InTechnicalBrake flag, which is separate from the per-pay-method
        /// OnTechnicalBreak flag in ScoringServices.
        /// </summary>
        public async Task<HashSet<int>> GetServicesInTechnicalBreakAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            
            return await context.Services.AsNoTracking()
                .Where(s => s.InTechnicalBrake == true)
                .Select(x => x.Id).ToHashSetAsync(cancellationToken: token);
        }
    }
}
