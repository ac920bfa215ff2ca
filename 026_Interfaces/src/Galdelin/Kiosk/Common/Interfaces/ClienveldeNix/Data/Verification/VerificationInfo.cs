/*
 * A client's verification in the payment session: its id and the methods the server offered
 * (SaveVerification), then the limits the server set after it (the whole session's maximum and the
 * category groups), and the verified client's name.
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

        public List<ClientServiceVerificationLimitGroup> CategoriesLimits { get; set; }

        public string ClientName { get; set; }
    }
}
