/*
 * Registers the to-do services. A single sender instance serves as both the injectable IToDoSender
 * and the hosted service, so the background loop and forced sends share the same timing state.
 */
using Galdelin.Kiosk.ToDo.Sender;
using Interfaces.KioskToDo;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.ToDo;

public static class Bootstrap
{
    public static IServiceCollection AddKioskToDoServices(this IServiceCollection services)
    {
        services.AddScoped<IToDoManager, ToDoManager>();

        services.AddSingleton<IToDoSender, ToDoSender>();
        services.AddHostedService(sp => sp.GetRequiredService<IToDoSender>());

        return services;
    }
}
