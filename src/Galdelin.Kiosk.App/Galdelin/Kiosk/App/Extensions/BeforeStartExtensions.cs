/*
 * Startup hook on the service collection. It configures the console, logs the entry assembly
 * version through Serilog's static logger, and returns the same collection so calls can be
 * chained.
 */
using System.Reflection;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Modules.StartTasks.BeforeStartTasks;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Galdelin.Kiosk.App.Extensions
{
    public static class BeforeStartExtensions
    {
        public static IServiceCollection BeforeStart(this IServiceCollection serviceCollection)
        {
            // The provider's scope is disposed when the method returns.
            using var serviceScope = serviceCollection.BuildServiceProvider().CreateScope();

            ConsoleConfigurator.Configure();

            // ForContext tags these log entries with this type as their source context.
            var logger = Log.ForContext(typeof(BeforeStartExtensions));
            logger.Information("KioskApp Start: " + Assembly.GetEntryAssembly().GetName().Version.ToString());

            return serviceCollection;
        }
    }
}
