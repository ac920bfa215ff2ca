/*
 * What the kiosk knows of the current client's verification: its id and the methods the server
 * offers, then, once the client is verified, the most the client may pay in all and per category
 * of payments, and the verified client's name.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Verification;

namespace Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.Data.Verification
{
    public class VerificationInfo
    {
        public long VerificationId { get; set; }

        public ICollection<VerificationMethod> VerificationMethods { get; set; }

        public decimal TotalPayMax { get; set; }

        public List<ClientServiceVerificationLimitGroup> CategoriesLimits { get; set; } = new();

        public string ClientName { get; set; }
    }
}
