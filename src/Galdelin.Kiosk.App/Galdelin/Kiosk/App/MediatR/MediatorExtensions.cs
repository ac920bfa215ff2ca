/*
 * Registers MediatR handlers found among this assembly's public, non-abstract classes through
 * AddMediatRHandlers.
 */
using Microsoft.Extensions.DependencyInjection;
using Galdelin.Kiosk.Modules.MediatR;
using System.Linq;
using System.Reflection;

namespace Galdelin.Kiosk.App.MediatR;

public static class MediatorExtensions
{
    public static IServiceCollection AddLocalMediatR(this IServiceCollection services)
    {
        var assemblies = new[] { typeof(MediatorExtensions).Assembly };

        // Only exported types are scanned, so internal handler classes in this assembly are not
        // registered.
        var types = assemblies.SelectMany(x => x.ExportedTypes)
            .Select(t => t.GetTypeInfo())
            .Where(t => t.IsClass && !t.IsAbstract);
            
        services.AddMediatRHandlers(types);

        return services;
    }
}
