/*
 * Registers AutoMapper with the dependency container, so the mapping profiles and the resolvers
 * and actions they use can be injected.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Modules.StartTasks
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddMappers(this IServiceCollection services)
        {
            // Register AutoMapper and scan all loaded assemblies for Profile classes.
            services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());
            // Returning the collection lets registrations be chained.
            return services;
        }
    }
}
