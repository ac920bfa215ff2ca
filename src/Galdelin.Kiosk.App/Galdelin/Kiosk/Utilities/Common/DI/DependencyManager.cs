/*
 * Static service locator for code that is not built by dependency injection (static classes,
 * devices, view models made with new). The start hands it the built provider right after the host
 * is built; Resolve returns the registered service, or null when there is none or before that.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Utilities.Common.DI;

public static class DependencyManager
{
    /// <summary>
    /// The application's root provider, set once by the start.
    /// </summary>
    public static IServiceProvider? ServiceProvider { get; set; }

    public static T Resolve<T>()
    {
        var provider = ServiceProvider;
        return provider is null ? default! : provider.GetService<T>()!;
    }
}
