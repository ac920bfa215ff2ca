/*
 * Reports the terminal's number from an ID accessor and its street address, which it fetches as a
 * kiosk property through MediatR and then keeps in a static field.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Providers.Implementations.Base;
using Interfaces.Certificates;
using MediatR;
using Microsoft.Extensions.Logging;
using System;

namespace Galdelin.Kiosk.Providers.Implementations
{
    internal class KioskInfoProvider : BaseProvider, IKioskInfoProvider
    {
        private readonly ITerminalIdAccessor _terminalIdAccessor;
        private readonly IMediator _mediator;

        /// <summary>
        /// Because the field is static, one fetched address is shared by every instance in the
        /// process, even though each scope gets its own provider.
        /// </summary>
        static string _kioskAddress;

        public KioskInfoProvider(ILogger<KioskInfoProvider> logger, IServiceProvider serviceProvider,
            ITerminalIdAccessor terminalIdAccessor, IMediator mediator) : base(logger, serviceProvider)
        {
            _terminalIdAccessor = terminalIdAccessor;
            _mediator = mediator;
        }

        /// <summary>
        /// A missing terminal ID becomes -1.
        /// </summary>
        public int KioskId => _terminalIdAccessor.TerminalId ?? -1;

        public string KioskAdderss
        {
            get
            {
                if (!string.IsNullOrEmpty(_kioskAddress))
                    return _kioskAddress;

                // Blocks until the request completes. A null or empty reply is stored but fails
                // the check above, so the next read asks again.
                _kioskAddress = _mediator.Send(new GetKioskProperty(KioskPropertyKeys.KIOSK_ADDRESS, null)).Result;

                return _kioskAddress;
            }
        }
    }
}
