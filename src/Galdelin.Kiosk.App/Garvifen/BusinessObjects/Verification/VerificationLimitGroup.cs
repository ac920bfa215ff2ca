/*
 * Pairs a list of payment ids with one maximum pay sum for that group.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Verification
{
    public class VerificationLimitGroup
    {
        public List<long> PaymentsLimitGroup { get; set; }
        public decimal MaxPaySum { get; set; }
    }
}
