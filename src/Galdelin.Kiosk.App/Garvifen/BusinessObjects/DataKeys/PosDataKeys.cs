/*
 * Names of the payment params a POS terminal's answer is stored under. A card payment sends the
 * transaction's RRN and the card number with its confirmation, and PaymentInfoKeys are the params
 * that go along as its result data.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.DataKeys
{
    public static class PosDataKeys
    {
        public const string TransactionRrn = nameof(TransactionRrn);

        public const string CardNumber = nameof(CardNumber);

        public static readonly HashSet<string> PaymentInfoKeys = [TransactionRrn, CardNumber];
    }
}
