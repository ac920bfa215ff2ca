/*
 * Registers the card reader and POS terminal services through their installers and returns the
 * same collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using Galdelin.Kiosk.DeviceManager.Installers;

namespace Galdelin.Kiosk.DeviceManager;

public static class Bootstrap
{
    public static IServiceCollection AddDevices(this IServiceCollection services)
    {
        services.AddCardReaders();
        services.AddPosDevices();
        return services;
    }
}
