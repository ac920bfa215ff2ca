/*
 * Provides an Entity Framework Core session over a SQLite database for the kiosk's data sets.
 * OnConfiguring takes the connection string from the injected options and attaches every
 * registered interceptor. OnModelCreating first turns reflection over [Key] attributes into
 * composite primary keys, then runs the per-area configuration extensions. Migrate and
 * MigrateAsync bring the schema up to date, logging failures instead of throwing them.
 * CreateNewContext and CreateNewContextAsync hand out additional sessions through the injected
 * factory, so a caller can work outside this instance.
 */
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Model.Ad;
using Galdelin.Kiosk.Data.Model.Certificates;
using Galdelin.Kiosk.Data.Model.Details;
using Galdelin.Kiosk.Data.Model.Encashments;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Model.KioskToDos;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Payouts;
using Galdelin.Kiosk.Data.Model.Rating;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Model.Statistic;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

namespace Galdelin.Kiosk.Data.Repository
{
    /// <summary>
    /// Every dependency arrives through the constructor, so an instance must come from the service
    /// container or the factory, not from a parameterless construction.
    /// </summary>
    public class KioskDbContext : DbContext
    {
        /// <summary>
        /// Read through Value in OnConfiguring, so the connection string is taken when the context
        /// is first configured, not at construction.
        /// </summary>
        private readonly IOptions<DatabaseOptions> _databaseOptions;
        private readonly ILogger<KioskDbContext> _logger;
        /// <summary>
        /// Used only by the CreateNewContext methods to produce separate sessions rather than
        /// returning this one.
        /// </summary>
        private readonly IKioskDbContextFactory _kioskDbContextFactory;
        private readonly IDbCryptoService _dbCryptoService;
        /// <summary>
        /// Lets OnConfiguring resolve every IInterceptor registration at configuration time.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        public KioskDbContext(IOptions<DatabaseOptions> databaseOptions, ILogger<KioskDbContext> logger, IKioskDbContextFactory kioskDbContextFactory, IDbCryptoService dbCryptoService, IServiceProvider serviceProvider)
        {
            _databaseOptions = databaseOptions;
            _logger = logger;
            _kioskDbContextFactory = kioskDbContextFactory;
            _dbCryptoService = dbCryptoService;
            _serviceProvider = serviceProvider;
        }

        public DbSet<Address> Addresses { get; set; }
        public DbSet<BillAcceptInfo> BillAcceptInfos { get; set; }
        public DbSet<Button> Buttons { get; set; }
        public DbSet<Cassette> Cassettes { get; set; }
        public DbSet<Bill> Bills { get; set; }
        public DbSet<Payment> Payments { get; set; }
        public DbSet<PaymentMethodType> PaymentMethodTypes { get; set; }
        public DbSet<PaymentParam> PaymentParams { get; set; }
        public DbSet<PaymentNotification> PaymentNotifications { get; set; }
        public DbSet<KioskDevice> KioskDevices { get; set; }
        public DbSet<EventLog> EventLogs { get; set; }
        public DbSet<KioskProperty> KioskProperties { get; set; }
        public DbSet<KioskLock> KioskLocks { get; set; }
        public DbSet<Language> Languages { get; set; }
        public DbSet<Translation> Translations { get; set; }
        public DbSet<Content> Content { get; set; }
        public DbSet<ServiceParam> ServiceParams { get; set; }
        public DbSet<Service> Services { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<ServiceCard> ServiceCards { get; set; }
        public DbSet<ServiceCardSecret> ServiceCardSecrets { get; set; }
        public DbSet<Currency> Currencies { get; set; }
        public DbSet<Provider> Providers { get; set; }
        public DbSet<ServiceGroup> ServiceGroups { get; set; }
        public DbSet<Commission> Commissions { get; set; }
        public DbSet<ServiceRate> ServiceRates { get; set; }
        public DbSet<Certificate> Certificates { get; set; }
        public DbSet<KioskConfigSetting> KioskConfigSettings { get; set; }
        public DbSet<Playlist> Playlist { get; set; }
        public DbSet<BlacklistDetailsDictionary> BlacklistDetailsDictionary { get; set; }
        public DbSet<DetailsDictionary> DetailsDictionary { get; set; }
        public DbSet<PartialEncashment> PartialEncashments { get; set; }
        public DbSet<BillsReturnHistory> BillsReturnHistory { get; set; }
        public DbSet<KioskTraffic> KioskTraffics { get; set; }
        public DbSet<TerminalEvaluationCount> TerminalEvaluationCount { get; set; }
        public DbSet<TerminalEvaluationConfig> TerminalEvaluationsConfig { get; set; }
        public DbSet<Payout> Payouts { get; set; }
        public DbSet<PayoutBillsMoveHistory> PayoutBillsMoveHistory { get; set; }
        public DbSet<Rating> Ratings { get; set; }
        public DbSet<ServiceCategory> ServiceCategories { get; set; }
        public DbSet<ServiceStatistic> ServicesStatistic { get; set; }
        public DbSet<ServicesXButtons> ServicesXButtons { get; set; }
        public DbSet<ServicesXServiceGroups> ServicesXServiceGroups { get; set; }
        public DbSet<StatisticTypes> StatisticTypes { get; set; }
        public DbSet<KioskStatistic> KioskStatistics { get; set; }
        public DbSet<KioskToDo> KioskToDos { get; set; }
        public DbSet<Advertisement> Advertisements { get; set; }
        public DbSet<AdvertisementData> AdvertisementData { get; set; }
        public DbSet<AdvertisementService> AdvertisementServices { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // GetServices returns every registration of IInterceptor. When there are none, the
            // sequence is empty and no interceptor is added.
            optionsBuilder.AddInterceptors(_serviceProvider.GetServices<IInterceptor>());
            optionsBuilder.UseSqlite(_databaseOptions.Value.ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Finds the entity types whose CLR class marks more than one property with [Key].
            // Single-key types are skipped here and keep their usual key discovery.
            var itemsWithMultipleKeyAttributes = modelBuilder.Model
                .GetEntityTypes()
                .Where(t => t.ClrType.GetProperties()
                    .Count(p => p.CustomAttributes
                        .Any(a => a.AttributeType == typeof(KeyAttribute))) > 1);

            foreach (var item in itemsWithMultipleKeyAttributes)
            {
                // Builds the ordered key list from the [Column(Order = n)] value on each key
                // property. Every such property must carry exactly one [Column] attribute that
                // sets Order as a named argument. Otherwise the Single calls throw and the model
                // cannot be built. For example, OrderId with Order = 1 and LineNo with Order = 0
                // sort to ["LineNo", "OrderId"].
                var keys = item.ClrType.GetProperties()
                    .Where(p => p.CustomAttributes.Any(a => a.AttributeType == typeof(KeyAttribute)))
                    .OrderBy(p => p.CustomAttributes
                        .Single(x => x.AttributeType == typeof(ColumnAttribute))
                            ?.NamedArguments?
                        .Single(y => y.MemberName == nameof(ColumnAttribute.Order))
                        .TypedValue.Value ?? 0)
                    .Select(x => x.Name)
                    .ToArray();
                // Declares the composite primary key with columns in that sorted order. The
                // sequence matters because it sets the column order of the key.
                modelBuilder.Entity(item.ClrType).HasKey(keys);
            }

            // The per-area extensions run after the composite keys are set. Within this list, a
            // later fluent call on the same entity overrides an earlier setting.
            modelBuilder.OnCertificatesModelCreating();
            modelBuilder.OnServiceCardModelCreating();
            modelBuilder.OnBillModelCreating();
            modelBuilder.OnCassetteModelCreating();
            modelBuilder.OnPayoutModelCreating();
            modelBuilder.OnBillsReturnHistoryModelCreating();
            modelBuilder.OnBlacklistDetailsDictionaryModelCreating();
            modelBuilder.OnDetailsDictionaryModelCreating();
            modelBuilder.OnKioskTrafficModelCreating();
            modelBuilder.OnPartialEncashmentCreating();
            modelBuilder.OnPaymentExternalIdModelCreating();
            modelBuilder.OnPaymentMethodTypeModelCreating();
            modelBuilder.OnPaymentNotificationModelCreating();
            modelBuilder.OnPayoutBillsMoveHistoryModelCreating();
            modelBuilder.OnPlaylistModelCreating();
            modelBuilder.OnRatingModelCreating();
            modelBuilder.OnServiceCategoryModelCreating();
            modelBuilder.OnServiceGroupModelCreating();
            modelBuilder.OnServiceModelCreating();
            modelBuilder.OnServicesXButtonsModelCreating();
            modelBuilder.OnServicesXServiceGroupsModelCreating();
            modelBuilder.OnButtonsModelCreating();
            modelBuilder.OnServiceStatisticModelCreating();
            modelBuilder.OnTerminalEvaluationCountModelCreating();
            modelBuilder.OnTerminalEvaluationsConfigModelCreating();
            modelBuilder.OnLanguageModelCreating();
            modelBuilder.OnTranslationModelCreating();
            modelBuilder.OnKioskToDoModelCreating();
            modelBuilder.OnAdvertisementModelCreating();
            modelBuilder.OnPaymentModelCreating();
            modelBuilder.OnEventLogModelCreating();
            modelBuilder.OnKioskDeviceModelCreating();
            modelBuilder.OnCommissionModelCreating();

            // The base implementation is called after all custom configuration.
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Applies all pending migrations synchronously. Any exception is caught and passed to the
        /// logger's Error extension, so the caller gets no signal that the schema update failed.
        /// </summary>
        public void Migrate()
        {
            try
            {
                Database.Migrate();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Asks for pending migrations first and calls MigrateAsync only when there are any. This
        /// logs each pending name before applying them, and logs a skip message when the list is
        /// empty.
        /// </summary>
        public async Task MigrateAsync()
        {
            try
            {
                _logger.LogInformation("🔍 Перевірка міграцій...");
                // Materialised with ToList because the list is enumerated twice, once by Any and
                // once by the logging loop.
                var pending = (await Database.GetPendingMigrationsAsync()).ToList();

                if (pending.Any())
                {
                    _logger.LogInformation("🟡 Наявні незастосовані міграції:");
                    foreach (var m in pending)
                        _logger.LogInformation("➡️ " + m);
                    _logger.LogInformation("🚀 Виконуємо міграції...");
                    // Applies every pending migration in order. An exception from here skips the
                    // success message and goes to the catch block below.
                    await Database.MigrateAsync();
                    _logger.LogInformation("✅ Міграції успішно застосовані");
                }
                else
                {
                    _logger.LogInformation("✅ Нові міграції відсутні, пропускаємо");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its details and swallowed, so callers continue even
                // if the database was not migrated.
                _logger.LogError(ex, "❌ Помилка при виконанні міграцій");
            }
        }

        /// <summary>
        /// Returns a context made by the injected factory, not this instance. Work done on it is
        /// tracked apart from this context's change tracker.
        /// </summary>
        public KioskDbContext CreateNewContext()
        {
            return _kioskDbContextFactory.CreateDbContext();
        }

        /// <summary>
        /// Async form of CreateNewContext. The cancellation token is passed straight to the
        /// factory.
        /// </summary>
        public async Task<KioskDbContext> CreateNewContextAsync(CancellationToken token = default)
        {
            return await _kioskDbContextFactory.CreateDbContextAsync(token);
        }
    }
}
