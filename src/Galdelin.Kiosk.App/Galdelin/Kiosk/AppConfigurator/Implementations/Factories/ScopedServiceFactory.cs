/*
 * Resolves a requested service from a fresh dependency scope, created on each call from the
 * injected provider.
 */
using Intefaces.Factories;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Galdelin.Kiosk.AppConfigurator.Implementations.Factories
{
	internal class ScopedServiceFactory : IScopedServiceFactory
	{
		private IServiceProvider _serviceProvider;

		public ScopedServiceFactory(IServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;
		}

		public T Resolve<T>() where T : class
		{
			if (_serviceProvider == null)
			{
				throw new InvalidOperationException("ServiceProvider не ініціалізований!");
			}

			// The scope is left open after Resolve returns, so whatever that scope owns
			// stays usable by the caller.
			var scope = _serviceProvider.CreateScope();
			return scope.ServiceProvider.GetRequiredService<T>();
		}
	}
}
