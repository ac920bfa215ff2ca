/*
 * Registers the NFC reader, its builder and an auto-search manager as singletons, exposing each
 * builder and manager instance under several interfaces.
 */
using DeviceManager.Builders;
using DeviceManager.SearchManagers;
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Readers.Nfc;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.DeviceManager.Installers;

public static class CardReaderInstaller
{
    public static IServiceCollection AddCardReaders(this IServiceCollection services)
    {
        services.AddSingleton<INfcReader, NfcReader>();
        services.AddSingleton<NfcReaderBuilder>();
        // The factory delegates resolve the concrete singleton, so both builder interfaces get the
        // same NfcReaderBuilder instance.
        services.AddSingleton<IAutoSearchDeviceBuilder<INfcReader>>(sp => sp.GetRequiredService<NfcReaderBuilder>());
        services.AddSingleton<IDeviceBuilder<INfcReader>>(sp => sp.GetRequiredService<NfcReaderBuilder>());
        services.AddSingleton<AutoSearchDeviceManager<INfcReader>>();
        services.AddSingleton<IDeviceSearchManager<INfcReader>>(sp =>
            sp.GetRequiredService<AutoSearchDeviceManager<INfcReader>>());
        // The hosted service is that same manager singleton, so the host starts the instance that
        // other services receive.
        services.AddHostedService(sp => sp.GetRequiredService<AutoSearchDeviceManager<INfcReader>>());

        return services;
    }
}
