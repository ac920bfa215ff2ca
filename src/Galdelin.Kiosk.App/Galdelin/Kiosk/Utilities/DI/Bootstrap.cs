/*
 * Registers the utility services as singletons. Display and swap-file services are chosen by the
 * running operating system, while the other services are shared by every platform.
 */
using System.Runtime.InteropServices;

using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Utilities.DisplayHelpers;
using Galdelin.Kiosk.Utilities.DisplayHelpers.Implementation;
using Galdelin.Kiosk.Utilities.Hardware;
using Galdelin.Kiosk.Utilities.Managers;
using Galdelin.Kiosk.Utilities.Managers.Implementations;
using Galdelin.Kiosk.Utilities.Waiters;

using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Utilities.DI;

public static class Bootstrap
{
    public static IServiceCollection AddUtilities(this IServiceCollection services)
    {
        // SystemTime is registered under its own type, so consumers must ask for SystemTime
        // itself.
        services.AddSingleton<SystemTime>();
        services.AddSingleton<IHardwareInformation, HardwareInformation>();
        services.AddSingleton<IDefaultPageWaiter, DefaultPageWaiter>();

        // Only Windows and Linux get IDisplay and ISwapFileManager. On any other system these
        // interfaces have no registration.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            services.AddSingleton<IDisplay, WindowsDisplay>();
            services.AddSingleton<ISwapFileManager, WindowsSwapFileManager>();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            services.AddSingleton<IDisplay, LinuxDisplay>();
            services.AddSingleton<ISwapFileManager, LinuxSwapFileManager>();
        }

        // The same collection is returned so further registrations can be chained.
        return services;
    }
}
