/*
 * Registers the encashment manager, the receipt factory and providers, the barcode designer and
 * the verification process, all as singletons. Because of that, the verification process and the
 * chosen provider live for the whole lifetime of the container.
 */
using BarCodeDesigner;
using Galdelin.Kiosk.BarCodeDesigner;
using Galdelin.Kiosk.Processing;
using Galdelin.Kiosk.Processing.Encashment;
using Galdelin.Kiosk.Processing.Encashment.Factory;
using Galdelin.Kiosk.Processing.Verifications;
using Interfaces;
using Microsoft.Extensions.DependencyInjection;
using PaymentModules.Encashment.Providers;
using SettingsConfig;
using SettingsConfig.Sections;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddEncashmentManager(this IServiceCollection services)
        {
            return services
                .AddSingleton<IEncashmentManager, EncashmentManager>()
                .AddSingleton<IEncashmentCheckFactory, EncashmentCheckFactory>()
                .AddSingleton<IEncashmentCheckProvider>(sp =>
                {
                    var settingsManager = sp.GetRequiredService<SettingsManager>();
                    // The provider is chosen once, on first resolution, from
                    // PrintersSettings.EncashmentCheckType, so later settings changes do not
                    // switch it. Any unrecognised value falls back to the default provider.
                    return settingsManager.Settings.PrintersSettings.EncashmentCheckType switch
                    {
                        EncashmentCheckType.Default => sp.GetRequiredService<DefaultEncashmentCheckProvider>(),
                        EncashmentCheckType.NorviliaBank => sp.GetRequiredService<NorviliaEncashmentCheckProvider>(),
                        _ => sp.GetRequiredService<DefaultEncashmentCheckProvider>(),
                    };
                })
                .AddSingleton<DefaultEncashmentCheckProvider>()
                .AddSingleton<NorviliaEncashmentCheckProvider>()
                .AddSingleton<IBarCodeDesigner, NorviliaFlatBarCodeDesigner>()
                .AddSingleton<IVerificationProcess, VerificationProcess>();
        }
    }
}
