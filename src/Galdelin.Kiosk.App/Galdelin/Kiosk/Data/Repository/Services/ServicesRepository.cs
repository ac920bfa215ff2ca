/*
 * Resolves kiosk payment services from the SQLite store through EF Core. Each read opens its own
 * short-lived context from the injected factory and disposes it in a finally block. Lookups by
 * identity tag or card prefix first find a matching ServiceParams row, then pass the service id to
 * GetByIdAsync, which loads the full service with its related entities. Card-number matching runs
 * in raw SQL whose tie-break ordering depends on a kiosk property, and falls through to the
 * default card top-up query when no prefix matches. Deletes load tracked entities and log failures
 * instead of rethrowing them.
 */
using System.Linq.Expressions;
using AutoMapper;
using CacheManager;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Data.Repository.Payments;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Interfaces.Providers;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Interfaces;

namespace Galdelin.Kiosk.Data.Repository.Services;

public partial class ServicesRepository : BaseRepository, IServicesRepository, IDBServices
{
    private readonly ContentRepository _contentRepository;
    private readonly CurrenciesRepository _currenciesRepository;
    private readonly ProvidersRepository _providersRepository;
    private readonly IServiceGroupsRepository _serviceGroupsRepository;
    private readonly ServiceCategoriesRepository _serviceCategoriesRepository;
    private readonly CommissionsRepository _commissionsRepository;
    private readonly ServicesXServiceGroupsRepository _servicesXServiceGroupsRepository;
    private readonly IServiceDictionary _serviceDictionary;
    private readonly IMapper _mapper;
    private readonly IKioskPropertyProvider _kioskPropertyProvider;
    private readonly TranslationsRepository _translationsRepository;

    /// <summary>
    /// Picks the tie-break ordering in ServiceByCardNumberBINAsync: 1 ranks by estimated
    /// commission, 2 by NfcPriority, 3 by NfcPriority then commission. It is read from the provider
    /// on every access, with -1 passed as the fallback; any value other than 1 to 3 leaves only the
    /// prefix-length ordering.
    /// </summary>
    protected int ServiceSearchPriorityModeViaNfc =>
        this._kioskPropertyProvider.GetInt(KioskPropertyKeys.ServiceSearchPriorityModeViaNfc, -1);

    public ServicesRepository(IKioskDbContextFactory kioskDbContextFactory,
        ContentRepository contentRepository,
        CurrenciesRepository currenciesRepository,
        ProvidersRepository providersRepository,
        IServiceGroupsRepository serviceGroupsRepository,
        ServiceCategoriesRepository serviceCategoriesRepository,
        CommissionsRepository commissionsRepository,
        ServicesXServiceGroupsRepository servicesXServiceGroupsRepository,
        IServiceDictionary serviceDictionary,
        IMapper mapper,
        IKioskPropertyProvider kioskPropertyProvider,
        TranslationsRepository translationsRepository
        ) : base(kioskDbContextFactory)
    {
        _translationsRepository = translationsRepository;
        _contentRepository = contentRepository;
        _currenciesRepository = currenciesRepository;
        _providersRepository = providersRepository;
        _serviceGroupsRepository = serviceGroupsRepository;
        _serviceCategoriesRepository = serviceCategoriesRepository;
        _commissionsRepository = commissionsRepository;
        _serviceDictionary = serviceDictionary;
        _servicesXServiceGroupsRepository = servicesXServiceGroupsRepository;
        _mapper = mapper;
        _kioskPropertyProvider = kioskPropertyProvider;
    }

    /// <summary>
    /// Shared by every Cacheable and DeepCacheable attribute in this class, so changing it changes
    /// them all.
    /// </summary>
    private const int CacheDuration = 24;
    private const CacheUnit CacheDurationUnit = CacheUnit.Hours;

    private const string UniversalPaymentService = "UniversalPaymentService";
    private const string ArmyAssistanceService = "ArmyAssistanceService";
    private const string CashDeskService = "CashDeskService";

    /// <summary>
    /// Names of ServiceParams rows: CardBINs holds a comma-separated list of card prefixes,
    /// DefaultCardReplenishment marks the fallback top-up service, and ServiceIdentity holds the
    /// identity tag.
    /// </summary>
    private const string CardBinParamName = "CardBINs";
    private const string DefaultCardParamName = "DefaultCardReplenishment";
    private const string IdentityParamName = "ServiceIdentity";

    /// <summary>
    /// Table names the raw SQL below formats in, as the entities' Table attributes give them.
    /// </summary>
    private static class ServiceParams { public const string TableName = "ServiceParams"; }
    private static class Services { public const string TableName = "Services"; }

    [Cacheable(CacheDuration, CacheDurationUnit)]
    public async Task<bool> HasServiceIdentityAsync(string identityValue, CancellationToken cancellationToken)
    {
        var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // No tracking is needed, since the row is only tested for existence.
            var serviceParamEntity = await context.ServiceParams
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Name == IdentityParamName && x.StringValue == identityValue, cancellationToken);

            // ServiceId read through ?. is null only when no row matched, so the result is true
            // exactly when a ServiceIdentity param with this value exists.
            return serviceParamEntity?.ServiceId is not null;
        }
        finally
        {
            // Disposing in finally releases the context even when the query throws or is
            // cancelled.
            if (context != null)
                await context.DisposeAsync();
        }
    }

    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<Service?> GetByIdAsync(int serviceId, CancellationToken cancellationToken)
    {
        var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Loads the full graph in a single joined query, with no AsSplitQuery unlike the list
            // methods. Results are detached, so later edits to the returned object are not written
            // back. Returns null when no row has this id.
            var result = await context.Services
                .Include(x => x.ServiceGroup)
                .Include(x => x.Provider)
                .Include(x => x.Currency)
                .Include(x => x.Commissions)
                .Include(x => x.ServiceParams)
                .Include(x => x.Image)
                .Include(x => x.TopImage)
                .Include(x => x.TopImageDisabled)
                .Include(x => x.IconForServiceInGroup)
                .Include(x => x.IconForServiceInGroupDisabled)
                .Include(x => x.ServiceCategory)
                .Include(x => x.Button)
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == serviceId, cancellationToken);

            return result;
        }
        finally
        {
            if (context != null)
                await context.DisposeAsync();
        }
    }

    public async Task<List<Service>> GetShortByIdsAsync(IEnumerable<int> serviceIds, CancellationToken cancellationToken = default)
    {
        var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Only Commissions are loaded, so navigations such as Provider or Button stay null on
            // the results. Ids with no row are simply absent from the list, and there is no cache
            // attribute, so every call reaches the database.
            var result = await context.Services.Where(s => serviceIds.Contains(s.Id)).Include(x => x.Commissions).AsNoTracking().ToListAsync(cancellationToken);
            return result;
        }
        finally
        {
            if (context != null)
                await context.DisposeAsync();
        }
    }

    /// <summary>
    /// Отримати інформацію про сервіс по номеру картки
    /// </summary>
    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<Service> GetByCardBinAsync(string bin,
        CancellationToken cancellationToken)
    {
        // Delegates to the raw-SQL prefix matcher with the default withoutPayMethod, so no payment
        // method is excluded. When nothing matches, the default top-up service is returned, and
        // that may be null.
        return await this.ServiceByCardNumberBINAsync(bin, token: cancellationToken);
    }

    /// <summary>
    /// Отримати інформацію про сервіс по номеру картки
    /// </summary>
    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    protected async Task<Service?> GetByCardBinInternalAsync(string bin,
        CancellationToken cancellationToken)
    {
        // Two-step fallback: take the first CardBINs row whose text contains bin anywhere,
        // otherwise the first DefaultCardReplenishment row with a non-empty value. Neither query
        // is ordered, so when several rows qualify, the one used is whichever SQLite yields first.
        var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Витягуємо id сервісу по BIN картки
            var idParam = await context.ServiceParams
                                      .Where(x => x.Name == CardBinParamName)
                                      .Where(x => !string.IsNullOrEmpty(x.StringValue) &&
                                                  x.StringValue.Contains(bin))
                                      .AsNoTracking()
                                      .FirstOrDefaultAsync(cancellationToken)
                                  ??
                                  await context.ServiceParams
                                      .Where(x => x.Name == DefaultCardParamName)
                                      .Where(x => !string.IsNullOrEmpty(x.StringValue))
                                      .AsNoTracking()
                                      .FirstOrDefaultAsync(cancellationToken);
            // GetByIdAsync opens its own context, so the full service is loaded separately from
            // this one, which is disposed afterwards.
            return idParam is not null ? 
                await this.GetByIdAsync(idParam.ServiceId, cancellationToken) : 
                null;
        }
        finally
        {
            if (context != null)
                await context.DisposeAsync();
        }
    }
    
    /// <summary>
    /// Отримати інформацію про сервіс поповнення картки по номеру картки
    /// </summary>
    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<Service?> ServiceByCardNumberBINAsync(
        string cardNumber,
        int withoutPayMethod = (int)PayMethod.NoPayMethod,
        CancellationToken token = default)
    {
        // The recursive CTE splits each CardBINs value into one row per prefix. Seeds come only
        // from services that also have a CashToCardAdditionalService param with a NULL value, and
        // a comma is appended to each seed. Each step cuts the text at the first comma; substr
        // with start 0 returns instr minus one characters, which drops the comma. For "1234,56"
        // the rows are ('', "1234,56,"), then ("1234", "56,"), then ("56", ""), where recursion
        // stops. The empty seed bin is filtered out by the WHERE clause.
        string query =
            $@"WITH RECURSIVE split(ServiceId, bin, StringValue) AS (
                                SELECT sp.ServiceId, '', sp.StringValue||',' FROM ServiceParams sp 
                                JOIN ServiceParams sp1 
                                ON sp1.ServiceId = sp.ServiceId AND sp1.Name = 'CashToCardAdditionalService' AND sp1.StringValue IS NULL 
                                WHERE sp.Name = '{CardBinParamName}'
                                UNION ALL SELECT
                                ServiceId,
                                substr(StringValue, 0, instr(StringValue, ',')),
                                substr(StringValue, instr(StringValue, ',')+1)
                                FROM split WHERE StringValue!=''
                            ) 
                            SELECT s.ServiceId AS Value
                            FROM split s
                            LEFT JOIN Services serv ON serv.Id = s.ServiceId
                            JOIN Commissions com ON com.ServiceId = serv.Id {(withoutPayMethod != (int)PayMethod.NoPayMethod ? $"AND com.PaymentMethod <> {withoutPayMethod}" : string.Empty)}
                            WHERE s.bin!='' AND @cardNumber LIKE s.bin || '%'
                                  AND {HasNoFlag("serv.position", Position.Invisible)}
                            ORDER BY length(s.bin) DESC
                                    {(ServiceSearchPriorityModeViaNfc == 1
                                        ? @",(SELECT CASE WHEN (IFNULL(ce1.Rate, 0) * serv.PayMin) + IFNULL(ce1.Sum, 0) < ce1.Min THEN ce1.Min ELSE (IFNULL(ce1.Rate, 0) * serv.PayMin) + IFNULL(ce1.Sum, 0) END 
                        FROM Commissions ce1 
                        JOIN PaymentMethodTypes AS pmt ON pmt.PayMethodTypeId = 1 
                        WHERE ce1.ServiceId = s.ServiceId AND ce1.PaymentMethod = pmt.PaymentMethod AND IFNULL(ce1.AmountFrom, serv.PayMin) <= serv.PayMin 
                                    LIMIT 1) ASC"
                                        : ServiceSearchPriorityModeViaNfc == 2
                                            ? @", IFNULL(serv.NfcPriority , 0) DESC"
                                            : ServiceSearchPriorityModeViaNfc == 3
                                                ? @", IFNULL(serv.NfcPriority , 0) DESC " +
                                                  @", (SELECT CASE WHEN (IFNULL(ce1.Rate, 0) * serv.PayMin) + IFNULL(ce1.Sum, 0) < ce1.Min THEN ce1.Min ELSE (IFNULL(ce1.Rate, 0) * serv.PayMin) + IFNULL(ce1.Sum, 0) END " +
                                                  @" FROM Commissions ce1 " +
                                                  @" JOIN PaymentMethodTypes AS pmt ON pmt.PayMethodTypeId = 1 " +
                                                  @" WHERE ce1.ServiceId = s.ServiceId AND ce1.PaymentMethod = pmt.PaymentMethod AND IFNULL(ce1.AmountFrom, serv.PayMin) <= serv.PayMin " +
                                                  @" LIMIT 1) ASC"
                                                : string.Empty)}
                            ";
        // Commissions is inner-joined, so a service with no commission row, or only rows for
        // withoutPayMethod, never matches, and a service can appear once per commission row.
        // Longest prefix wins: card "123499" prefers "1234" over "12". Mode 1 then orders ties by
        // Rate*PayMin+Sum, floored at Min, taken from a commission whose method has
        // PayMethodTypeId 1. For example, Rate 0.01, PayMin 100, Sum 2 and Min 5 gives 5, and
        // lower values come first.
        var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        try
        {
            // The card number is bound as a parameter, with null becoming an empty string that
            // matches no prefix. EF Core reads the scalar column through its Value alias, and
            // FirstOrDefault takes the top-ranked id or null.
            var serviceId = await context.Database.SqlQueryRaw<int?>(query, new SqliteParameter("@cardNumber", cardNumber ?? string.Empty)).FirstOrDefaultAsync();

            // With no prefix match, falls through to the default top-up lookup using the same
            // payment-method exclusion.
            return serviceId is not null
                ? await GetByIdAsync(serviceId.Value, token)
                : await this.GetDefaultDefaultCardReplenishmentServiceAsync(withoutPayMethod, token);
        }
        finally
        {
            if (context != null)
                await context.DisposeAsync();
        }
    }

    /// <summary>
    /// Отримати інформацію про сервіс поповнення картки по замовчуванню
    /// </summary>
    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<Service?> GetDefaultDefaultCardReplenishmentServiceAsync(
        int withoutPayMethod = (int)PayMethod.NoPayMethod,
        CancellationToken token = default)
    {
        // Picks the lowest ServiceId among visible services that have a non-null
        // DefaultCardReplenishment param and at least one commission not using withoutPayMethod.
        // ORDER BY with LIMIT 1 makes the choice deterministic. Column names come from nameof, so
        // they must match the entity property names.
        var query =
            $@" SELECT s.{nameof(ServiceParam.ServiceId)} AS Value
                FROM {ServiceParams.TableName} s
                LEFT JOIN {Services.TableName} serv ON serv.id = s.ServiceId
                JOIN Commissions com ON com.ServiceId = serv.Id {(withoutPayMethod != (int)PayMethod.NoPayMethod ? $"AND com.PaymentMethod <> {withoutPayMethod}" : string.Empty)}
                WHERE s.{nameof(ServiceParam.Name)} = '{DefaultCardParamName}'
                    AND s.{nameof(ServiceParam.StringValue)} IS NOT NULL
                    AND {HasNoFlag("serv.position", Position.Invisible)}
                ORDER BY s.{nameof(ServiceParam.ServiceId)}
                LIMIT 1
                ";

        var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        try
        {
            // The query takes no parameters, because withoutPayMethod is an int formatted into the
            // text. Null is returned when no service qualifies.
            var serviceId = await context.Database.SqlQueryRaw<int?>(query).FirstOrDefaultAsync();

            return serviceId is not null ? (await GetByIdAsync(serviceId.Value, token)) : null;
        }
        finally
        {
            if (context != null)
                await context.DisposeAsync();
        }
    }

    /// <summary>
    /// Отримати інформацію про сервіс по його Identity
    /// </summary>
    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<Service?> GetByIdentityAsync(string identityValue, CancellationToken cancellationToken)
    {
        var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Витягуємо id сервісу метою identity
            var idParam = await context.ServiceParams
                .Where(x => x.Name == IdentityParamName && x.StringValue == identityValue)
                .AsNoTracking()
                .FirstOrDefaultAsync(cancellationToken);

            // The identity is compared by equality, unlike the substring match in the card lookup.
            // When several rows carry the same value, the first one returned decides the service.
            return idParam is not null ? await this.GetByIdAsync(idParam.ServiceId, cancellationToken) : null;
        }
        finally
        {
            if (context != null)
                await context.DisposeAsync();
        }
    }

    /// <summary>
    /// Отримати всі сервіси (якщо не буде переданий параметр buttonId, або не всі сервіси)
    /// по ID кнопки (категорії)
    /// </summary>
    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<List<Service>> GetByButtonIdAsync(
        int? buttonId,
        CancellationToken cancellationToken,
        bool filterInvisible = true)
    {
        var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {

            // With a buttonId, a service is kept if it has no button, sits on that button, or sits
            // on another button. (The model's buttons carry no ExCategory/NonExCategory flags and
            // its services no ExButtonIds, so no other button excludes a service.) Without a
            // buttonId, every service passes. Setting filterInvisible to false makes the
            // visibility test true for all rows.
            return buttonId is not null
                ? await context.Services
                    .Where(x => filterInvisible ? !x.Position.HasFlag(Position.Invisible) : true)
                    .Include(x => x.Button)
                    .Where(x => x.ParentButtonId == null ||
                                x.ParentButtonId == buttonId ||
                                x.Button != null && x.ParentButtonId != buttonId)
                    .Include(x => x.ServiceGroup)
                    .Include(x => x.Provider)
                    .Include(x => x.Currency)
                    .Include(x => x.Commissions)
                    .Include(x => x.ServiceParams)
                    .Include(x => x.Image)
                    .Include(x => x.TopImage)
                    .Include(x => x.TopImageDisabled)
                    .Include(x => x.IconForServiceInGroup)
                    .Include(x => x.IconForServiceInGroupDisabled)
                    .Include(x => x.ServiceCategory)
                    .AsSplitQuery()
                    .AsNoTracking()
                    .ToListAsync(cancellationToken)
                : await context.Services
                    .Include(x => x.Button)
                    .Where(x => filterInvisible ? !x.Position.HasFlag(Position.Invisible) : true)
                    .Include(x => x.ServiceGroup)
                    .Include(x => x.Provider)
                    .Include(x => x.Currency)
                    .Include(x => x.Commissions)
                    .Include(x => x.ServiceParams)
                    .Include(x => x.Image)
                    .Include(x => x.TopImage)
                    .Include(x => x.TopImageDisabled)
                    .Include(x => x.IconForServiceInGroup)
                    .Include(x => x.IconForServiceInGroupDisabled)
                    .Include(x => x.ServiceCategory)
                    .AsSplitQuery()
                    .AsNoTracking()
                    .ToListAsync(cancellationToken);

        }
        finally
        {
            if (context != null)
                await context.DisposeAsync();
        }
    }

    
    /// <summary>
    /// Отримати перелік сервісів по списку ідентифікаторів
    /// </summary>
    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<List<Service>> GetByIdsAsync(int[] serviceIds, CancellationToken cancellationToken)
    {
        var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Loads the same graph as GetByIdAsync, but as split queries so the many collection
            // includes are not multiplied into one wide join. An empty array yields an empty list,
            // and ids without a row are left out.
            var result = await context.Services
                .Include(x => x.ServiceGroup)
                .Include(x => x.Provider)
                .Include(x => x.Currency)
                .Include(x => x.Commissions)
                .Include(x => x.ServiceParams)
                .Include(x => x.Image)
                .Include(x => x.TopImage)
                .Include(x => x.TopImageDisabled)
                .Include(x => x.IconForServiceInGroup)
                .Include(x => x.IconForServiceInGroupDisabled)
                .Include(x => x.ServiceCategory)
                .Include(x => x.Button)
                .Where(x => serviceIds.Contains(x.Id))
                .AsSplitQuery()
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            return result;
        }
        finally
        {
            if (context != null)
                await context.DisposeAsync();
        }
    }

    /// <summary>
    /// Unlike the other readers, this creates and disposes no context. The query runs on the
    /// inherited DbContext when it is enumerated.
    /// </summary>
    public IQueryable<Service> Get() => DbContext.Services.AsNoTracking();


    /// <summary>
    /// The action gets a no-tracking Services query on a fresh context, which is disposed as soon
    /// as the action's task completes. The action must therefore materialise its result, for
    /// example with ToListAsync; an IQueryable returned as TResult would later run against a
    /// disposed context.
    /// </summary>
    public async Task<TResult> GetAsync<TResult>(Func<IQueryable<Service>, CancellationToken, Task<TResult>> queryAction, CancellationToken token = default)
    {
        var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        try
        {
            return await queryAction(context.Services.AsNoTracking(), token);
        }
        finally
        {
            if (context is not null)
                await context.DisposeAsync();
        }
    }
    
    public async Task DeleteAsync(List<int> ids, CancellationToken cancellationToken = default)
    {
        try
        {
            var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            try
            {
                // Entities are loaded with tracking, because RemoveRange needs tracked instances.
                // Ids with no row are ignored, and nothing is saved when none match.
                var entities = await context.Services
                    .Where(x => ids.Contains(x.Id))
                    .ToListAsync(cancellationToken);

                if (entities is not null && entities.Count > 0)
                {
                    context.RemoveRange(entities);

                    // One save removes all the matched services together.
                    await context.SaveChangesAsync(cancellationToken);
                }

                return;
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }
        catch (Exception e)
        {
            // Every failure, cancellation included, is logged and swallowed, so the caller sees a
            // completed task whether or not anything was deleted.
            Log.Error(e, "Error occured while tring to delete entity");
        }
    }

    public async Task DeleteAsync(int serviceId, CancellationToken cancellationToken = default)
    {

        try
        {
            var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            try
            {
                // Single-id variant of the same flow: a tracked load, and a missing id does
                // nothing.
                var entity = await context.Services
                    .Where(x => x.Id == serviceId)
                    .FirstOrDefaultAsync(cancellationToken);

                if (entity is not null)
                {
                    context.Remove(entity);

                    await context.SaveChangesAsync(cancellationToken);


                }
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }

            return;
        }
        catch (Exception e)
        {
            // As in the list overload, errors are logged and not rethrown.
            Log.Error(e, "Error occured while tring to delete entity");
        }
    }
}
