/*
 * The program's start. The order follows parts-B section 3: paths and settings first, then the web
 * host (Kestrel on http://localhost:5000, the address the ad player is bound to), the parts'
 * registrations, the built provider handed to the service locator, and the window.
 */
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.App.Middlewares.Extensions;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Utilities.Common.DI;
using Galdelin.Kiosk.Utilities.Common.DI.Resolvers;
using Galdelin.KioskConsts.PathData;
using Serilog;

namespace Galdelin.Kiosk.App;

public static class Program
{
    public const string Url = "http://localhost:5000";

    /// <summary>The window's title and the name of its profile folder under $HOME.</summary>
    public const string AppName = "Galdelin.Kiosk.App";

    /// <summary>
    /// Opens the window (the initialization page), starts the web host once the window exists and
    /// switches the window to the app; closing the window stops the host through the shutdown
    /// coordinator. After the window has closed, the dispatcher carries out the exit reason
    /// (restart, reboot, power-off).
    /// </summary>
    public static void Main(string[] args)
    {
        Galdelin.Kiosk.App.PhotinoUI.WindowManager windowManager = null;
        WebApplication app = BuildApp(args, () => windowManager = new Galdelin.Kiosk.App.PhotinoUI.WindowManager(AppName));
        string url = app.Configuration["Kestrel:Url"] ?? Url;
        try
        {
            windowManager.CreateAndRunWindow(
                onWindowCreated: async () =>
                {
                    await StartAsync(app);
                    windowManager.SwitchToMainWindow(url + "/");
                },
                onShutdown: () => app.Services
                    .GetRequiredService<Galdelin.Kiosk.Common.Interfaces.Providers.IAppShutdownCoordinator>()
                    .ExecuteStopAsync(() => app.StopAsync()));

            Galdelin.Kiosk.Utilities.DispatcherController.OnApplicationStopped();
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// The start once the window exists: the start tasks (AfterStartRunner), the web host, then the
    /// tasks that need the host (AfterHostStartRunner: the ad provider and the ad player, whose
    /// window loads /blazor/player after the switch to the main window). Tests start the host so;
    /// a host built without a window has no runners.
    /// </summary>
    public static async Task StartAsync(WebApplication app)
    {
        app.Services.GetService<Galdelin.Kiosk.Modules.StartTasks.AfterStart.AfterStartRunner>()?.RunAfterStartTasks();
        await app.StartAsync();
        app.Services.GetService<Galdelin.Kiosk.Modules.StartTasks.AfterHostStart.AfterHostStartRunner>()?.RunAfterHostStartTasks();
    }

    /// <summary>
    /// Builds the kiosk's web host as the program runs it; tests call it with their own paths and
    /// without a window (createWindowManager null: no window manager is registered).
    /// </summary>
    public static WebApplication BuildApp(string[] args, Func<Galdelin.Kiosk.Interfaces.UI.IWindowManager> createWindowManager = null)
    {
        // The app's own name (not the test host's), so that its static web assets manifest is
        // found: the Blazor script the host pages load (/blazor/_framework/blazor.server.js) comes
        // from it in every environment, not only in Development.
        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ApplicationName = typeof(Program).Assembly.GetName().Name });
        builder.WebHost.UseUrls(builder.Configuration["Kestrel:Url"] ?? Url);
        builder.WebHost.UseStaticWebAssets();

        PathHelper.CreateRequiredDirectories(builder.Configuration);

        // The log file's name and lines as the service menu's log tab reads them (LogDisplayer:
        // app-{KioskId}-<date>.log, KioskId from the kiosk's certificate, -1 without one).
        int kioskId = new Galdelin.Kiosk.Processing.Certificates.Common.Implementations.TerminalIdAccessor(null,
            new Galdelin.Kiosk.Processing.Certificates.Common.Implementations.CertificateAccessor(null)).TerminalId ?? -1;
        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(builder.Configuration)
            .Enrich.WithThreadId()
            .WriteTo.Console()
            .WriteTo.File(Path.Combine(PathHelper.LogPath, $"app-{kioskId}-.log"),
                rollingInterval: RollingInterval.Day, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{ThreadId}] {Level:u3} [{SourceContext}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();
        builder.Host.UseSerilog();

        IServiceCollection services = builder.Services;
        IConfiguration configuration = builder.Configuration;

        // Each part's registrations, in the order the code implies. Singletons that also handle
        // MediatR messages come before the MediatR scan.

        // utilities
        services.AddTransient(typeof(Lazy<>), typeof(LazyResolver<>));
        services.AddLocalStorage();
        Galdelin.Kiosk.Utilities.DI.Bootstrap.AddUtilities(services);
        services.AddKioskStatistic();

        // settings, integration API, encashment
        services.AddSettings();
        services.AddIntegrationApi(configuration);
        services.AddEncashmentManager();
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.RequisitesValidation.IRequisitesValidator, Galdelin.Kiosk.Processing.RequisitesValidator>();

        // contracts, factories
        Galdelin.Kiosk.AppConfigurator.Bootstrap.AddFactories(services, configuration);
        services.AddSingleton<Galdelin.Kiosk.Interfaces.DBus.Notifiers.ITimeChangeNotifier, Galdelin.Kiosk.Interfaces.DBus.Notifiers.TimeChangeNotifier>();
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.DI.IServiceResolver, Galdelin.Kiosk.Common.DI.ServiceResolver>();
        services.AddSingleton<global::Interfaces.Statistic.ICryptoSystem, global::Interfaces.Statistic.CryptoSystem>();

        // mapping
        Galdelin.Kiosk.Modules.StartTasks.Bootstrap.AddMappers(services);

        // certificates, service cards, to-do, kiosk services and providers
        services.AddCertificatesCommon();
        services.AddCertificates();
        services.AddAuthorizeLocker();
        services.AddKioskProviders();
        services.AddKioskServices();
        Galdelin.Kiosk.ToDo.Bootstrap.AddKioskToDoServices(services);

        // database: AddDatabase's check of kiosk.db already opens it with its key (045's
        // DbCryptoProvider over the certificate, registered by AddCertificates above); then the
        // schema is brought up to date.
        services.AddDatabase(configuration);
        using (ServiceProvider database = services.BuildServiceProvider())
        using (Galdelin.Kiosk.Data.Repository.KioskDbContext context = database
            .GetRequiredService<Galdelin.Kiosk.Data.Repository.Context.Factory.IKioskDbContextFactory>().CreateDbContext())
            context.Migrate();

        // network and downloads
        services.AddNetworkDeviceManager();
        services.Configure<Galdelin.Kiosk.Common.AppOptions>(configuration.GetSection(Galdelin.Kiosk.Common.AppOptions.SectionName));
        services.Configure<Galdelin.Kiosk.Common.Options.KioskAppOptions>(configuration.GetSection(Galdelin.Kiosk.Common.AppOptions.SectionName));
        services.Configure<Galdelin.Kiosk.Common.Options.WatchdogOptions>(configuration.GetSection(Galdelin.Kiosk.Common.Options.WatchdogOptions.SectionName));
        services.Configure<Galdelin.Kiosk.Common.Options.AppUpdateOptions>(configuration.GetSection(Galdelin.Kiosk.Common.Options.AppUpdateOptions.SectionName));
        services.AddDownloaders();

        // printers
        services.AddPrinters();

        // cash validators, domain features
        services.AddDomainFeatures();

        // POS, NFC, cash desk
        Galdelin.Kiosk.DeviceManager.Bootstrap.AddDevices(services);
        services.AddSingleton<Galdelin.Kiosk.Processing.CashDeskGateway.KioskCashDeskService>();
        services.AddSingleton<CashDesk.Bridge.ICashDeskService>(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.CashDeskGateway.KioskCashDeskService>());
        services.AddSingleton<Galdelin.Kiosk.Processing.CashDeskGateway.ICashDeskSettingsSource, Galdelin.Kiosk.Processing.CashDeskGateway.SettingsManagerCashDeskSettingsSource>();
        services.AddHostedService<Galdelin.Kiosk.Processing.CashDeskGateway.CashDeskHostedService>();

        // payments and remote control
        services.AddSingleton<Archivers.Interfaces.ISevenZipArchiver, Archivers.SevenZipArchiver>();
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.IUniqueIdGenerator, Galdelin.Kiosk.Processing.UniqueIdGenerator>();
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.IRefundContext, Galdelin.Kiosk.Processing.Refund.RefundContext>();
        services.AddSingleton<Galdelin.Kiosk.Processing.IClienveldeNixFactory, Galdelin.Kiosk.Processing.ClienveldeNixFactory>();
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.ClientService.IClienveldeNixsContext, Galdelin.Kiosk.Processing.ClienveldeNixsContext>();
        services.AddSingleton<Galdelin.Kiosk.Processing.ClienveldeNixs.PaymentMethodTypeManager>();
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.ClientService.IPaymentMethodTypeProvider>(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.ClienveldeNixs.PaymentMethodTypeManager>());
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.ClientService.IPaymentMethodTypeManager>(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.ClienveldeNixs.PaymentMethodTypeManager>());
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.ServiceMenu.IServiceMenuContext, Galdelin.Kiosk.Processing.ServiceMenu.ServiceMenuContext>();
        services.AddClientContext();
        // Cash intake, the senders and the remote control: one singleton each, the same instance
        // behind its interface, as hosted service and (through the MediatR scan below) as handler.
        services.AddSingleton<Galdelin.Kiosk.Processing.PaymentsReceiver>();
        services.AddSingleton<Galdelin.Kiosk.Common.IPaymentsReceiver>(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.PaymentsReceiver>());
        services.AddHostedService(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.PaymentsReceiver>());
        services.AddSingleton<Galdelin.Kiosk.Processing.EventsSender>();
        services.AddSingleton<global::Interfaces.Modules.IEventsSender>(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.EventsSender>());
        services.AddHostedService(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.EventsSender>());
        services.AddSingleton<Galdelin.Kiosk.Processing.PaymentsSender>();
        services.AddHostedService(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.PaymentsSender>());
        services.AddSingleton<Galdelin.Kiosk.Processing.RemoteController>();
        services.AddSingleton<global::Interfaces.IRemoteController>(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.RemoteController>());
        services.AddHostedService(sp => sp.GetRequiredService<Galdelin.Kiosk.Processing.RemoteController>());

        // app shell
        services.BeforeStart();
        // The display language and its texts (034's LanguageContext, which nothing registered):
        // the UI manager and every page translate through it; its start loads the dictionaries.
        services.AddSingleton<Galdelin.Kiosk.Data.Repository.Languages.LanguageContext>();
        services.AddSingleton<global::Interfaces.Languages.ILanguageContext>(sp => sp.GetRequiredService<Galdelin.Kiosk.Data.Repository.Languages.LanguageContext>());
        services.AddHostedService(sp => sp.GetRequiredService<Galdelin.Kiosk.Data.Repository.Languages.LanguageContext>());
        services.AddBlazor();
        services.AddBlazorServices();
        if (createWindowManager == null)
        {
            // No window (tests): the health service watches the window's circuits and restarts the
            // windows or the machine, fed by the Kestrel heartbeat; their starts (each the hosted
            // service AddBlazorServices adds right after it) are left out with the window.
            foreach (Type watched in new[] { typeof(Galdelin.Kiosk.Common.Interfaces.Health.IHealthService), typeof(Galdelin.Kiosk.App.BlazorApp.Services.Health.KestrelHeartbeatInterceptor) })
                services.RemoveAt(services.IndexOf(services.Single(d => d.ServiceType == watched)) + 1);
            // The health service itself stays, without a window manager: the circuit handler
            // reports each circuit to it, and only its left-out start reads the windows.
            services.AddSingleton(sp => new Galdelin.Kiosk.App.BlazorApp.Services.Health.HealthService(sp.GetRequiredService<ILogger<Galdelin.Kiosk.App.BlazorApp.Services.Health.HealthService>>(), null,
                sp.GetRequiredService<Galdelin.Kiosk.Common.Interfaces.Events.IEventLogService>(), sp.GetRequiredService<Galdelin.Kiosk.App.BlazorApp.Services.Health.IFrontendWatchdogExtended>(), sp.GetRequiredService<SettingsConfig.SettingsManager>()));
        }
        services.AddSkins();
        services.AddPageRouter();
        if (createWindowManager != null)
        {
            services.AddSingleton(createWindowManager());
            services.AddHostedService<Galdelin.Kiosk.App.BlazorApp.Services.Health.AdPlayerNightlyRecycleService>();
        }
        services.AddSingleton<Galdelin.Kiosk.Controls.IRouterContext, Galdelin.Kiosk.Controls.RouterContext>();
        services.AddSingleton<Galdelin.Kiosk.Controls.ITimeoutContext, Galdelin.Kiosk.App.BlazorApp.State.Implementations.Timeout.TimeoutService>();
        services.AddSingleton<Galdelin.Kiosk.Controls.Commands.IWindowCommands, Galdelin.Kiosk.Controls.Commands.WindowCommands>();
        services.AddSingleton<Galdelin.Kiosk.Controls.Inputs.IInputFactory, Galdelin.Kiosk.Controls.Inputs.Factory.InputFactory>();
        services.AddSingleton<Galdelin.Kiosk.Controls.Converters.IXmlToHtmlConverter, Galdelin.Kiosk.Controls.Converters.XmlToHtmlConverter>();
        services.AddSingleton<Galdelin.Kiosk.Controls.Converters.IXamlToHtmlConverter, Galdelin.Kiosk.Controls.Converters.XamlToHtmlConverter>();
        services.AddSingleton<Galdelin.Kiosk.Ipc.Interfaces.IKioskCommands, Galdelin.Kiosk.App.Ipc.KioskCommands>();

        // start tasks, system tasks, IPC, ad player: after every other area, since the
        // handler scan of AddSystemTasks (AddLocalMediatR) takes each class of this assembly once,
        // as the registration it has by then. The runners run the display check and the ad player,
        // which take the window: without one (tests) the start tasks are not registered.
        Galdelin.Kiosk.Modules.StartTasks.Bootstrap.AddAdvertisementPlayer(services);
        if (createWindowManager != null)
            Galdelin.Kiosk.Modules.StartTasks.Bootstrap.AddStartTasks(services);
        services.AddKioskPipes(configuration);
        Galdelin.Kiosk.SystemTasks.Bootstrap.AddSystemTasks(services);

        // MediatR scan, once
        Galdelin.Kiosk.Modules.MediatR.MediatorExtensions.AddMediatR(services);

        WebApplication app = builder.Build();
        DependencyManager.ServiceProvider = app.Services;

        // request pipeline
        app.UseMiddleware<Galdelin.Kiosk.App.Middlewares.RootRedirectMiddleware>();
        // The pages name some images by the absolute /static/media/... (push, card and cash desk pages).
        app.UseStaticFiles(Galdelin.Kiosk.App.Middlewares.Configuration.StaticFileConfigs.WwwRootFiles());
        app.UseBlazorApp(app.Environment);

        return app;
    }
}
