/*
 * Registers the custom mediator as a singleton and LoggingBehavior as an open generic pipeline
 * behavior. It then scans the exported concrete classes of the listed assemblies for
 * IRequestHandler<,> and INotificationHandler<> implementations. A singleton mediator works here
 * because each call opens its own scope.
 */
using System.Linq;
using System.Reflection;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using CacheManager;
using Galdelin.Kiosk.Data.Handlers;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Processing;

namespace Galdelin.Kiosk.Modules.MediatR;

public static class MediatorExtensions
{
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IServiceCollection, System.Collections.Generic.HashSet<System.Reflection.TypeInfo>> ScannedTypes = new();

    public static IServiceCollection AddMediatR(this IServiceCollection services)
    {
        services.AddSingleton<IMediator, KioskMediator>();
        services.AddSingleton(typeof(IPipelineBehavior<,>), typeof(LoggingBehavior<,>));

        var assemblies = new[] {
            typeof(KioskMediator).Assembly,
            typeof(Galdelin.Kiosk.Data.Handlers.Handlers.Devices.KioskDevicesHandler).Assembly,
            typeof(CacheManager.CacheableAttribute).Assembly,
            typeof(Galdelin.Kiosk.Common.Notifications.ServicesUpdated).Assembly,
            typeof(PaymentsReceiver).Assembly,
            typeof(ClienveldeNixsContext).Assembly,
            typeof(RemoteController).Assembly,
            typeof(PaymentsSender).Assembly
        }.SelectMany(x => x.ExportedTypes)
        .Select(t => t.GetTypeInfo())
        .Where(t => t.IsClass && !t.IsAbstract);

        AddMediatRHandlers(services, assemblies);
        return services;
    }

    public static IServiceCollection AddMediatRHandlers(this IServiceCollection services,
            System.Collections.Generic.IEnumerable<System.Reflection.TypeInfo> classTypes)
    {
        // In one assembly every scan finds the same classes: each class is registered once per
        // collection, however many scans run.
        var scanned = ScannedTypes.GetOrCreateValue(services);
        foreach (var type in classTypes)
        {
            if (!scanned.Add(type))
            {
                continue;
            }

            // Only registrations added before this runs are seen, and only the first matching
            // descriptor is used. If a class is already registered, its handler interfaces resolve
            // that registration's ServiceType with the same lifetime instead of creating a new
            // transient. For example, if a class is registered as a singleton,
            // IRequestHandler<A,B> returns that same singleton.
            var alreadyRegistered = services.FirstOrDefault(x =>
                x.ServiceType == type || x.ImplementationType == type);

            var interfaces = type.ImplementedInterfaces.Select(i => i.GetTypeInfo()).ToList();

            // A class that implements several handler interfaces gets one descriptor for each
            // interface.
            foreach (var requestType in interfaces.Where(i =>
                i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRequestHandler<,>)))
            {
                if(alreadyRegistered == null)
                    services.AddTransient(requestType.AsType(), type.AsType());
                else
                    services.Add(new ServiceDescriptor(
                        requestType.AsType(), sp => sp.GetService(alreadyRegistered.ServiceType), 
                        alreadyRegistered.Lifetime));
            }

            // Add is used rather than TryAdd, so every handler of the same notification stays
            // registered and Publish reaches them all. Scanning the same types twice adds each
            // mapping again.
            foreach (var notificationType in interfaces.Where(i =>
                i.IsGenericType && i.GetGenericTypeDefinition() == typeof(INotificationHandler<>)))
            {
                if(alreadyRegistered == null)
                    services.AddTransient(notificationType.AsType(), type.AsType());
                else
                    services.Add(new ServiceDescriptor(
                        notificationType.AsType(), sp => sp.GetService(alreadyRegistered.ServiceType), 
                        alreadyRegistered.Lifetime));
            }
        }
        return services;
    }

    /// <summary>
    /// Scans a single assembly for handlers only. It does not register the mediator or the logging
    /// behavior.
    /// </summary>
    public static IServiceCollection AddLocalMediatR(this IServiceCollection services, Assembly assembly)
    {
        var assemblies = assembly.ExportedTypes
        .Select(t => t.GetTypeInfo())
        .Where(t => t.IsClass && !t.IsAbstract);

        AddMediatRHandlers(services, assemblies);
        return services;
    }
}
