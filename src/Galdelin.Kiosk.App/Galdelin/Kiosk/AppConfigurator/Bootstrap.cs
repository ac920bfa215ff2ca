/*
 * Adds an extension that registers the scoped-resolving factory on the service collection and
 * returns the collection so calls can chain.
 */
using Galdelin.Kiosk.AppConfigurator.Implementations.Factories;
using Intefaces.Factories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.AppConfigurator
{
	public static class Bootstrap
	{
		public static IServiceCollection AddFactories(this IServiceCollection services, IConfiguration configuration)
		{
			// A single instance serves the whole container.
			services.AddSingleton<IScopedServiceFactory, ScopedServiceFactory>();
			return services;
		}
	}
}
