/*
 * Gathers the string keys of payment variables as compile-time constants. Their values are copied
 * into calling assemblies at build time, so changing one requires rebuilding every consumer.
 */
namespace Garvifen.BusinessObjects
{
    public class PaymentVariablesKeys
    {
        public const string CreditAccountNumber = "credit_account_number";
        public const string TranDest = "tran_dest";
        public const string PayerName = "payer_name";
        public const string TelNumber = "tel_number";
        public const string PayerOkpo = "payer_okpo";
        public const string DestName = "dest_name";
        public const string AccNumber = "acc_number";
        public const string CardNumber = "card_number";
        public const string CreditMfo = "credit_mfo";
        public const string DestOkpo = "dest_okpo";
        public const string RecipientInn = "recipient_inn";
        public const string IBAN = "iban";
        public const string PAN = "pan";
        /// <summary>
        /// orderId and subProviderId use camelCase rather than snake_case; keys must match exactly,
        /// case included.
        /// </summary>
        public const string OrderId = "orderId";
        public const string Rrn = "rrn";
        public const string SubProviderId = "subProviderId";
        public const string AdditionalParameter = "additional_parameter1";
    }
}
