/*
 * Registers StatisticsManager as the single shared IStatisticAccounter, so Variables persist
 * across all consumers.
 */
using Interfaces.Statistic;
using Galdelin.Kiosk.Statistic;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Bootstrap
{
    public static IServiceCollection AddKioskStatistic(this IServiceCollection services)
    {
        services.AddSingleton<IStatisticAccounter, StatisticsManager>();

        return services;
    }
}
