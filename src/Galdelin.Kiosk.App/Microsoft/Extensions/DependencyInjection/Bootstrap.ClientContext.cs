/*
 * Registers the client services and search contexts as singletons, so each is one shared instance
 * for the whole application. The class lives in the DI namespace, so the extension appears on
 * `IServiceCollection` without an extra using.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Search;
using Galdelin.Kiosk.Processing.ClientServices;
using Galdelin.Kiosk.Processing.Search;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Bootstrap
{
    public static IServiceCollection AddClientContext(this IServiceCollection services)
        => services.AddSingleton<IClientServicesContext, ClientServicesContext>()
            .AddSingleton<IMultiplyClientServicesContext, MultiplyClientServicesContext>()
            .AddSingleton<ISearchContext, SearchContext>()
            .AddSingleton<ICartSearchContext, CartSearchContext>();
}
