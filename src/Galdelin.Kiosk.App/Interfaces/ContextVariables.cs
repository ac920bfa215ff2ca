/*
 * String keys for shared context entries; note that CheckType's value is "PrintCheckType", not
 * "CheckType".
 */
namespace Interfaces
{
    public static class ContextVariables
    {
        public const string Payment = "Payment";
        public const string CheckType = "PrintCheckType";
        public const string PayId = "PayId";
        public const string ReceiptsDuplicates = "ReceiptsDuplicates";
    }
}
