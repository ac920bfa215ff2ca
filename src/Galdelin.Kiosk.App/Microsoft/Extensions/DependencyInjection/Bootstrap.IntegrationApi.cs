/*
 * Registers the processing server's clients. ApiOptions is bound from the "ApiOptions" section of
 * the configuration; ApiClientUrlService keeps the addresses (the Addresses table, then the
 * KioskApiURL setting, then ApiOptions) and runs as a hosted service. Each client is a typed
 * HttpClient named after its interface, which is the name BaseClient asks the factory for when the
 * address changes. The handler pipeline, outermost first: ErrorRequestHandler (address failover;
 * a missing certificate is not a server failure, so CertificateCheckHandler sits inside it),
 * CertificateCheckHandler, UserAgent, KioskId, XToken, EncryptionHandler (the body is encrypted
 * first) and AuthRequestHandler (the token and the signature of the body as sent). The token
 * client has no AuthRequestHandler and no encryption: it is the one that fetches the token. Nor
 * has it an ErrorRequestHandler: its request runs inside another request's AuthRequestHandler, and
 * a failure there reaches that request's ErrorRequestHandler, which moves to the next address once
 * (a second handler would move on again, back to the failed address when there are two).
 */
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Integration.Api.Clients;
using Galdelin.Kiosk.Integration.Api.Encryption;
using Galdelin.Kiosk.Integration.Api.Handlers;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddIntegrationApi(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<ApiOptions>(configuration.GetSection(nameof(ApiOptions)));
            services.AddMemoryCache();
            services.AddSingleton<ApiClientUrlService>();
            services.AddSingleton<IApiClientUrlService>(sp => sp.GetRequiredService<ApiClientUrlService>());
            services.AddHostedService(sp => sp.GetRequiredService<ApiClientUrlService>());
            services.AddSingleton<IAuthTokenProvider, AuthTokenProvider>();
            services.AddSingleton<IAesEncryptor, AesEncryptor>();
            services.AddSingleton<ApiErrorsHandler>();
            services.AddTransient<ErrorRequestHandler>()
                .AddTransient<CertificateCheckHandler>()
                .AddTransient<UserAgentRequestHandler>()
                .AddTransient<KioskIdRequestHandler>()
                .AddTransient<XTokenHandler>()
                .AddTransient<EncryptionHandler>()
                .AddTransient<AuthRequestHandler>();

            services.AddApiClient<ITokenApiClient, TokenApiClient>(withAuth: false);
            services.AddApiClient<IUpdatesApiClient, UpdatesApiClient>();
            services.AddApiClient<IPaymentsApiClient, PaymentsApiClient>();
            services.AddApiClient<IEventsApiClient, EventsApiClient>();
            services.AddApiClient<ICertificatesApiClient, CertificatesApiClient>();
            services.AddApiClient<IClientFullNameService, ClientFullNameService>();
            services.AddApiClient<IKioskToDoApiClient, KioskToDoApiClient>();
            services.AddApiClient<IPayoutsApiClient, PayoutsApiClient>();
            services.AddApiClient<IPhoneNumberVerificationClient, PhoneNumberVerificationClient>();
            services.AddApiClient<IPingService, PingService>();
            services.AddApiClient<IPollerService, PollerApiClient>();
            services.AddApiClient<IRefundPaymentClient, RefundPaymentClient>();
            services.AddApiClient<IServiceCardApiClient, ServiceCardApiClient>();
            services.AddApiClient<ISurveyApiClient, SurveyApiClient>();
            return services;
        }

        private static void AddApiClient<TClient, TImplementation>(this IServiceCollection services, bool withAuth = true)
            where TClient : class
            where TImplementation : class, TClient
        {
            var builder = services.AddHttpClient<TClient, TImplementation>(typeof(TClient).Name, (sp, client) =>
                    client.BaseAddress = sp.GetRequiredService<IApiClientUrlService>().GetCurrentAddress());
            if (withAuth)
            {
                builder.AddHttpMessageHandler<ErrorRequestHandler>();
            }
            builder.AddHttpMessageHandler<CertificateCheckHandler>()
                .AddHttpMessageHandler<UserAgentRequestHandler>()
                .AddHttpMessageHandler<KioskIdRequestHandler>()
                .AddHttpMessageHandler<XTokenHandler>();
            if (withAuth)
            {
                builder.AddHttpMessageHandler<EncryptionHandler>()
                    .AddHttpMessageHandler<AuthRequestHandler>();
            }
        }
    }
}
