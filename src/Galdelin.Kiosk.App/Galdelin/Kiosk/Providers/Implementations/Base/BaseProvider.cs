/*
 * Common base that stores the logger and service provider and resolves AutoMapper's IMapper for
 * derived providers.
 */
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;

namespace Galdelin.Kiosk.Providers.Implementations.Base
{
    internal class BaseProvider
    {
        protected ILogger<BaseProvider> Logger { get; init; }
        protected IServiceProvider ServiceProvider { get; init; }
        protected IMapper Mapper { get; init; }

        public BaseProvider(ILogger<BaseProvider> logger, IServiceProvider serviceProvider)
        {
            Logger = logger;
            ServiceProvider = serviceProvider;

            // Resolved in the constructor, so constructing any provider throws if IMapper is not
            // registered.
            Mapper = ServiceProvider.GetRequiredService<IMapper>();
        }
    }
}
