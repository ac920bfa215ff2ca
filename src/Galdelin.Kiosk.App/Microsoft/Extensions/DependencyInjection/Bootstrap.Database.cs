/*
 * Registers the local SQLite database for dependency injection: bound options, connection string
 * and crypto services, an event log that is also a hosted service, a singleton context factory
 * with interceptors, and the repositories. Many repositories are registered twice, once as a
 * scoped class and once as a singleton behind an interface. The options delegate reads the
 * connection string from the provider and the command timeout from settings read at registration.
 */
using Microsoft.EntityFrameworkCore;
using Galdelin.Kiosk.Data.Repository;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Galdelin.Kiosk.Data.Repository.Interceptors;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using ILoader = Interfaces.ILoader;
using IServiceDictionary = Interfaces.IServiceDictionary;

using Galdelin.Kiosk.Data.Repository.Kiosks;
using Galdelin.Kiosk.Data.Repository.Payments;
using Galdelin.Kiosk.Data.Repository.PartialEncashments;
using Galdelin.Kiosk.Data.Repository.Payouts;
using Galdelin.Kiosk.Data.Repository.Services;
using Galdelin.Kiosk.Data.Repository.Ad;
using Galdelin.Kiosk.Data.Repository.Details;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Repository.Certificates;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.Execute;
using Galdelin.Kiosk.Data.Repository.KioskToDos;
using Galdelin.Kiosk.Data.Repository.Others;
using Galdelin.Kiosk.Data.Repository.Providers;
using Galdelin.Kiosk.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using MediatR;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using Interfaces.DB;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Bootstrap
{
    public static IServiceCollection AddDatabase(this IServiceCollection services, IConfiguration configuration)
    {
        // Read once here for use in the options delegate below, so the command timeout does not
        // follow later configuration changes, unlike the IOptions binding on the next line.
        var dbOptions = configuration.GetSection("Database").Get<DatabaseOptions>();

        services.AddOptions<DatabaseOptions>().Bind(configuration.GetSection("Database"));
        services.AddTransient<IDbConnectionStringProvider, DbConnectionStringProvider>();
        services.AddTransient<IDbCryptoService, DbCryptoService>();
        
        services.AddTransient<IDbService, DbService>();

        // One EventLogService instance backs the interface and the hosted service, so callers and
        // the background run share its state.
        services.AddSingleton<EventLogService>();
        services.AddSingleton<IEventLogService>(sp => sp.GetRequiredService<EventLogService>());
        services.AddHostedService(sp => sp.GetRequiredService<EventLogService>());

        services.AddSingleton<IKioskDbContextFactory, KioskDbContextFactory>();
        
        // Called with only the registrations made so far, before the interceptors and the context
        // factory are added.
        DbChecker.TestDb(services);
        
        services.AddDbInterceptors();
        
        // With singleton lifetime the options are built once on first resolution, so the
        // connection string, including any password set by then, is fixed for the rest of the
        // process.
        services.AddDbContextFactory<KioskDbContext>((serviceProvider, optionsBuilder) => {
            var connectionStringProvider = serviceProvider.GetRequiredService<IDbConnectionStringProvider>();
            var connectionString = connectionStringProvider.GetConnectionString();

            optionsBuilder.UseSqlite(connectionString, builder =>
            {
                // Uses the TimeoutIntervalInSeconds setting, which defaults to 30 seconds when the
                // section leaves it out.
                builder.CommandTimeout(dbOptions.TimeoutIntervalInSeconds);
                // Loads included collections with joins in one command instead of separate queries
                // per collection.
                builder.UseQuerySplittingBehavior(QuerySplittingBehavior.SingleQuery);
            });
            
            // Tells EF Core to ignore these two diagnostic events instead of reporting them as
            // warnings.
            optionsBuilder.ConfigureWarnings(warnings => warnings.Ignore(
                CoreEventId.DetachedLazyLoadingWarning,
                CoreEventId.NavigationBaseIncludeIgnored
            ));
        }, ServiceLifetime.Singleton);
        
        //Repositories KIOSK
        services.AddScoped<EventLogsRepository>();
        services.AddScoped<KioskDevicesRepository>();
        // The scoped class registration and the singleton interface registration produce different
        // instances, so state in one is not seen through the other.
        services.AddSingleton<IDBKioskDeviceManager, KioskDevicesRepository>();
        services.AddScoped<KioskPropertiesRepository>();
        services.AddSingleton<IDBKioskProperties, KioskPropertiesRepository>();
        services.AddScoped<SettingsConfigRepository>();
        services.AddSingleton<IDBSettingsConfig, SettingsConfigRepository>();
        services.AddScoped<KioskTrafficRepository>();
        services.AddSingleton<IDBTrafficManager, KioskTrafficRepository>();
        services.AddScoped<AuthorizeRepository>();
        services.AddSingleton<IDBAuthorizeManager, AuthorizeRepository>();
        
        //Repositories PAYMENTS AND OUVELDENIXS
        services.AddScoped<BillAcceptInfosRepository>();
        services.AddSingleton<IDBBillsManager, BillAcceptInfosRepository>();
        services.AddScoped<CassettesRepository>();
        services.AddScoped<PartialEncashmentsRepository>();
        services.AddScoped<CurrenciesRepository>();
        services.AddScoped<PaymentMethodTypesRepository>();
        services.AddSingleton<IDBPaymentMethodManager, PaymentMethodTypesRepository>();
        services.AddScoped<KioskLocksRepository>();
        services.AddScoped<PaymentsRepository>();
        services.AddScoped<BillsReturnHistoryRepository>();
        services.AddSingleton<IBillsReturnHistoryManager, BillsReturnHistoryRepository>();
        services.AddScoped<PayoutsRepository>();
        
        ////Repositories SERVICES
        services.AddScoped<IButtonsRepository, ButtonsRepository>();
        services.AddScoped<ServicesXButtonsRepisitory>();
        services.AddScoped<ServicesXServiceGroupsRepository>();
        services.AddScoped<ContentRepository>();
        services.AddScoped<ProvidersRepository>();
        services.AddScoped<IServiceGroupsRepository, ServiceGroupsRepository>();
        services.AddScoped<ServiceCategoriesRepository>();
        services.AddScoped<CommissionsRepository>();

        // The interface registration is scoped here, not a singleton, unlike most repositories in
        // this method.
        services.AddScoped<IServicesRepository, ServicesRepository>()
            .ForwardScoped<IDBServices, IServicesRepository>();
        
        services.AddScoped<TranslationsRepository>();
        services.AddSingleton<IDBLanguageManager, TranslationsRepository>();
        
        services.AddScoped<ServiceRatesRepository>();
        
        services.AddScoped<ServiceStatisticRepository>();
        services.AddSingleton<IDBStatisticManager, ServiceStatisticRepository>();
        
        //Repositories OTHERS
        services.AddScoped<AddressesRepository>();
        services.AddScoped<UsersRepository>();
        services.AddScoped<ServiceCardsRepository>();
        services.AddSingleton<IDBServiceCardManager, ServiceCardsRepository>();
        // Registered only as a singleton, so one instance serves every scope.
        services.AddSingleton<CertificatesRepository>();
        services.AddScoped<RatingRepository>();
        
        //Repositories AD  
        services.AddScoped<PlayListRepository>();
        services.AddScoped<AdsRepository>();
        services.AddSingleton<IDbAdManager, AdsRepository>();

        //Repositories DETAILS
        services.AddScoped<DetailsRepository>();
        services.AddSingleton<IDBDetailsManager, DetailsRepository>();
        
        services.AddScoped<IExecuteQuery, ExecuteUniversalQuery>();
        
        // One XmlServiceDictionary instance serves as IServiceDictionary, as ILoader, as the service
        // parameters' provider (039's InputFactory) and as the
        // MediatR handler for ServicesUpdated, so an update notification reaches the same instance
        // that loaders and readers use.
        services.AddSingleton<IServiceDictionary, XmlServiceDictionary>();
        services.AddSingleton<ILoader>(sp => sp.GetRequiredService<IServiceDictionary>());
        services.AddSingleton<global::Interfaces.IServiceParametersProvider>(sp => sp.GetRequiredService<IServiceDictionary>());
        // The cast throws InvalidCastException if IServiceDictionary is ever registered with
        // another class.
        services.AddSingleton<INotificationHandler<ServicesUpdated>>(sp => (XmlServiceDictionary)sp.GetRequiredService<IServiceDictionary>());
     
        //Repositories KIOSK TO-DOS
        services.AddScoped<KioskToDoRepository>();
        services.AddSingleton<IDBToDos, KioskToDoRepository>();
        
        // Returns the same collection so further registrations can be chained.
        return services;
    }
}
