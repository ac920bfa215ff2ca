/*
 * Supplies the time at which a payment is treated as opened, and makes a client payments context
 * available lazily through a property.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.Providers.Implementations.Base;
using Microsoft.Extensions.Logging;
using System;

namespace Galdelin.Kiosk.Providers.Implementations
{
    internal class PaymentTimeProvider : BaseProvider, IPaymentTimeProvider
    {
        /// <summary>
        /// Lazy delays resolving the context until ClienveldeNixsContext is first read.
        /// </summary>
        private readonly Lazy<IClienveldeNixsContext> _clienveldeNixsContextLazy;

        protected IClienveldeNixsContext ClienveldeNixsContext => _clienveldeNixsContextLazy.Value;

        public PaymentTimeProvider(ILogger<PaymentTimeProvider> logger, IServiceProvider serviceProvider,
            Lazy<IClienveldeNixsContext> clienveldeNixsContextLazy)
            : base(logger, serviceProvider)
        {
            _clienveldeNixsContextLazy = clienveldeNixsContextLazy;
        }

        public DateTime GetPayOpenTime(IClienveldeNix payment)
        {
            // The result is the current UTC clock time at the call, and the payment argument does
            // not affect it.
            DateTime payTime = DateTime.UtcNow;

            return payTime;
        }
    }
}
