/*
 * Gathers the verification method types listed as automatic into one set of integer values, so an
 * int type id such as VerificationMethod.VerificationTypeId can be tested with a single Contains
 * call instead of a chain of comparisons.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Verification
{
    public static class VerificationConsts
    {
        public static readonly HashSet<int> AutoVerificationTypes =  new HashSet<int>
        {
            (int)Data.Enums.VerificationMethodType.SpecialCardScanner,
            (int)Data.Enums.VerificationMethodType.Virtual,
            (int)Data.Enums.VerificationMethodType.AutoKeyPressed,
            (int)Data.Enums.VerificationMethodType.BankCard,
            (int)Data.Enums.VerificationMethodType.CardScanner,
            (int)Data.Enums.VerificationMethodType.IDCardScanner,
            (int)Data.Enums.VerificationMethodType.SimpleCardScanner,
        };
    }
}
