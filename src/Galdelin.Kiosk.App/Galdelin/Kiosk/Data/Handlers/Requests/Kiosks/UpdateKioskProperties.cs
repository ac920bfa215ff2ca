/*
 * A Unit-returning MediatR request that carries kiosk properties as string key and string value
 * pairs; the dictionary is held by reference, not copied.
 */
using MediatR;

using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Kiosks
{
	public class UpdateKioskProperties : IRequest<Unit>
    {
        public IDictionary<string, string> KioskProperties { get; }

        public UpdateKioskProperties(IDictionary<string, string> kioskProperties)
        {
            KioskProperties = kioskProperties;
        }
    }
}
