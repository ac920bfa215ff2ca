/*
 * A spending limit the server sets after a client's verification: the payments it covers and the
 * most they may total.
 */
using System.Collections.Generic;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.Data.Verification
{
    public class ClientServiceVerificationLimitGroup
    {
        public decimal PayMaxOverride { get; set; }

        public List<IClienveldeNix> PaymentsLimitGroup { get; set; }
    }
}
