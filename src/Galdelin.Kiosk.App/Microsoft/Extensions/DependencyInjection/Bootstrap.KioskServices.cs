/*
 * Registers the kiosk services; the class sits in the DependencyInjection namespace so the
 * extension is visible wherever that namespace is imported.
 */
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Services.Implementations;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Bootstrap
{
    public static IServiceCollection AddKioskServices(this IServiceCollection services)
    {
        services.AddScoped<ICardTokenService, CardTokenService>();
        services.AddScoped<Galdelin.Kiosk.Common.Interfaces.ClientService.INfcCardPaymentService, NfcCardPaymentService>();
        services.AddScoped<IEmailService, MailKitEmailService>();
        // As singletons, the selector and the cached technical break set are shared for the
        // application's lifetime.
        services.AddSingleton<IPaymentMethodSelector, PaymentMethodSelector>();
        services.AddSingleton<ITechnicalBreakService, TechnicalBreakService>();
        return services;
    }
}
