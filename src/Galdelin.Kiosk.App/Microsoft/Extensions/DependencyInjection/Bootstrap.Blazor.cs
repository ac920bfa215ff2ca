/*
 * Extension methods that fill the dependency injection container for the kiosk front end. They
 * cover screen and state services, health and watchdog background services, the Blazor Server and
 * SignalR settings, the skins and the navigation routers. Many services are registered once as a
 * concrete singleton, then exposed under more interfaces or as hosted services through factories
 * that resolve that same registration. As a result every consumer and the host share one instance.
 * Scoped services live for one Blazor circuit, singletons are shared by all circuits, and
 * transients are new on each resolve. The methods don't depend on each other and can be called in
 * any order.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Pollers.Wrappers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers.Wrappers;
using Galdelin.Kiosk.App.BlazorApp.Components.Skins;
using Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;
using Galdelin.Kiosk.App.BlazorApp.Context;
using Galdelin.Kiosk.App.BlazorApp.Handlers;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Providers.Implementations;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.Services.CircuitHandlers;
using Galdelin.Kiosk.App.BlazorApp.Services.Health;
using Galdelin.Kiosk.App.BlazorApp.Services.Implementations;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Inputs;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.PopupKeyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Router;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Timeout;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.UserActivity;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Validation;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UserActivity;
using Galdelin.Kiosk.App.PageRouter;
using Galdelin.Kiosk.App.PageRouter.PreValidaotors;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Health;
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Galdelin.Kiosk.Common.Interfaces.Watchdog;
using IWatchdogService = Galdelin.Kiosk.Common.Interfaces.Watchdog.IWatchdogService;
using Galdelin.Kiosk.Interfaces.Skins;
using Galdelin.Kiosk.Interfaces.UI.UserActivity;
using Interfaces;
using Interfaces.Skins;
using Interfaces.UI;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.SignalR;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddBlazorServices(this IServiceCollection services)
        {
            // InputMediator is scoped, so each circuit gets its own. The popup, timeout and
            // activity services below are singletons shared by every circuit.
            services.AddScoped<IInputMediator, InputMediator>();
            services.AddSingleton<ValidationWindowService>();

            services.AddSingleton<PopupService>();
            services.AddSingleton<PopupKeyboardService>();

            services.AddSingleton<IUserActivityTracker, UserActivityTracker>();
            // Forwards IUserActivityService to the tracker singleton; the lambda compiles only
            // because IUserActivityTracker converts to IUserActivityService. Registering the
            // interface separately would create a second tracker with its own state.
            services.AddSingleton<IUserActivityService>(sp => sp.GetRequiredService<IUserActivityTracker>());

            services.AddSingleton<PageTimeoutService>();
            services.AddSingleton<PopupTimeoutService>();
            services.AddSingleton<AreYouHereService>();
            services.AddSingleton<IAppUIManager, AppUIManager>();
            services.AddSingleton<IServicePageImplementationChecker, ServicePageImplementationChecker>();
            // IUIManager resolves to the same AppUIManager instance as IAppUIManager.
            services.AddSingleton<IUIManager>(sp => sp.GetRequiredService<IAppUIManager>());

            services.AddSingleton<OperatorCodesHelper>();

            services.AddScoped<IPaymentDetailsProvider, PaymentDetailsProvider>();
            services.AddScoped<IFullNameDataProvider, FullNameDataProvider>();
            services.AddSingleton<IPaymentFinalizer, PaymentFinalizer>();
            services.AddSingleton<IPageProvider, PageProvider>();
            services.AddSingleton<IUserAgreementProvider, UserAgreementProvider>();
            // The user agreement provider also serves as ILoader, as the same singleton.
            services.AddSingleton<ILoader>(sp => sp.GetRequiredService<IUserAgreementProvider>());

            services.AddSingleton<IAppShutdownCoordinator, AppShutdownCoordinator>();

            services.AddSingleton<IWatchdogService, WatchdogService>();
            // HealthService is registered concretely first, then IHealthService and the hosted
            // service both resolve it, so the instance the host starts is the one callers query.
            // AddHostedService<HealthService>() on its own would create a separate instance.
            services.AddSingleton<HealthService>();
            services.AddSingleton<IHealthService>(sp => sp.GetRequiredService<HealthService>());
            services.AddHostedService(sp => sp.GetRequiredService<HealthService>());

            // FrontendWatchdog follows the same pattern under three names, two interfaces and a
            // hosted service, all backed by one instance.
            services.AddSingleton<FrontendWatchdog>();
            services.AddSingleton<IFrontendWatchdog>(sp => sp.GetRequiredService<FrontendWatchdog>());
            services.AddSingleton<IFrontendWatchdogExtended>(sp => sp.GetRequiredService<FrontendWatchdog>());
            services.AddHostedService(sp => sp.GetRequiredService<FrontendWatchdog>());

            // Hosted services start in registration order: health service, frontend watchdog,
            // Kestrel heartbeat interceptor, disk space watcher, then PaymentEventHandler.
            services.AddSingleton<KestrelHeartbeatInterceptor>();
            services.AddHostedService(sp => sp.GetRequiredService<KestrelHeartbeatInterceptor>());

            services.AddSingleton<DiskSpaceWatcher>();
            services.AddSingleton<IDiskSpaceWatcher>(sp => sp.GetRequiredService<DiskSpaceWatcher>());
            services.AddHostedService(sp => sp.GetRequiredService<DiskSpaceWatcher>());

            services.AddScoped<IVerificationManager, VerificationManager>();
            services.AddScoped<IVerificationMethodModelFactory, VerificationMethodModelFactory>();

            services.AddSingleton<IPaymentsReceiverState, PaymentsReceiverState>();
            services.AddSingleton<IPaymentsReceiverNavigationService, PaymentsReceiverNavigationService>();

            services.AddSingleton<IUIDispatcher, UIDispatcher>();

            services.AddSingleton<IPageThemeService, PageThemeService>();

            // Registered as CircuitHandler so Blazor Server notifies it of circuit lifecycle
            // events; because it is scoped, each circuit gets its own instance.
            services.AddScoped<CircuitHandler, ForceDisposeCircuitHandler>();

            services.AddScoped<IPayCommandService, PayCommandService>();

            services.AddSingleton<IShiftScreenService, ShiftScreenService>();

            // Poller wrappers are transient, so each resolve returns a separate wrapper instance.
            services.AddTransient<MessagePollerWrapper>();
            services.AddTransient<TelegamQrPollerWrapper>();
            services.AddTransient<MonoPushPollerWrapper>();
            services.AddTransient<TelrirenPushPollerWrapper>();
            services.AddTransient<BankVostokPushPollerWrapper>();
            services.AddTransient<BankPushPollerWrapper>();

            // Scoped, so each circuit has one RenderSyncContext and one AsyncRenderSyncContext.
            services.AddScoped<RenderSyncContext>();
            services.AddScoped<AsyncRenderSyncContext>();

            services.AddScoped<RouterListenerService>();

            services.AddTransient<VerificationGenericPageService>();
            services.AddTransient<ServiceGenericPageViewModel>();

            services.AddTransient<IKeyboardFactory, KeyboardFactory>();

            // The host builds PaymentEventHandler itself, and it cannot be resolved as a service
            // by its concrete type.
            services.AddHostedService<PaymentEventHandler>();

            return services;
        }

        public static IServiceCollection AddBlazor(this IServiceCollection services)
        {
            // Ephemeral data protection keeps its keys in memory only. After a restart, payloads
            // protected by the previous process can no longer be unprotected, and clients must
            // start a new circuit.
            services
                .AddDataProtection()
                .UseEphemeralDataProtectionProvider();

            services
                .AddRazorComponents()
                .AddInteractiveServerComponents(options =>
                {
                    // A retention period of zero drops a circuit as soon as its connection is
                    // lost, so a reconnecting client cannot resume it and starts over.
                    options.DisconnectedCircuitRetentionPeriod = TimeSpan.Zero;
                    // Both detailed-error switches send exception details to the browser instead
                    // of a generic message.
                    options.DetailedErrors = true;
                });

            services.Configure<HubOptions>(options =>
            {
                options.EnableDetailedErrors = true;
                // The server pings every 5 s. If nothing arrives from a client for 15 s, which is
                // three ping intervals, the server closes that connection, and with zero retention
                // the circuit is dropped at once.
                options.KeepAliveInterval = TimeSpan.FromSeconds(5);
                options.ClientTimeoutInterval = TimeSpan.FromSeconds(15);
                // 128 * 1024 = 131,072 bytes is the cap on any single message from the browser; a
                // larger one is rejected with an error.
                options.MaximumReceiveMessageSize = 128 * 1024;
            });

            return services;
        }

        /// <summary>
        /// Registers ten skins through AddSkin, then the skin helper, manager and data provider.
        /// Resolving IEnumerable&lt;ISkin&gt; yields the skins in this order, DefaultSkin first and
        /// CashDeskQuavotraLightSkin last.
        /// </summary>
        public static IServiceCollection AddSkins(this IServiceCollection services)
        {
            services.AddSkin<DefaultSkin>();
            services.AddSkin<DefaultLightSkin>();

            services.AddSkin<VelritroSkin>();
            services.AddSkin<VelritroLightSkin>();

            services.AddSkin<BrideViaSkin>();
            services.AddSkin<BrideViaLightSkin>();

            services.AddSkin<VostokBankSkin>();
            services.AddSkin<VostokBankLightSkin>();

            services.AddSkin<CashDeskQuavotraSkin>();
            services.AddSkin<CashDeskQuavotraLightSkin>();

            services.AddSingleton<SkinHelper>();

            services.AddSingleton<SkinManager>();
            // ISkinManager forwards to the SkinManager singleton.
            services.AddSingleton<ISkinManager>(sp => sp.GetRequiredService<SkinManager>());

            services.AddSingleton<SkinDataProvider>();

            return services;
        }

        /// <summary>
        /// Registers one skin instance under two names: its own type and one more ISkin entry.
        /// Resolving a single ISkin returns the last one registered, CashDeskQuavotraLightSkin.
        /// </summary>
        private static IServiceCollection AddSkin<TSkin>(this IServiceCollection services)
            where TSkin : class, ISkin
        {
            services.AddSingleton<TSkin>();
            services.AddSingleton<ISkin>(sp => sp.GetRequiredService<TSkin>());

            return services;
        }

        /// <summary>
        /// Only the payment method router is exposed through an interface. The cash and cash desk
        /// routers resolve only by concrete type, and the pre-validator only by its interface.
        /// </summary>
        public static IServiceCollection AddPageRouter(this IServiceCollection services)
        {
            services.AddSingleton<CashNavigationRouter>();
            services.AddSingleton<CashDeskNavigationRouter>();
            services.AddSingleton<IPageRouterPreValidator, PageRouterPreValidator>();

            services.AddSingleton<PaymentMethodNavigationRouter>();
            services.AddSingleton<IPaymentMethodNavigationRouter>(sp => sp.GetRequiredService<PaymentMethodNavigationRouter>());

            return services;
        }
    }
}
