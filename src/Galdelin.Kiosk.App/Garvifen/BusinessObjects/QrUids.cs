/*
 * Holds a fixed QR identifier as a constant.
 */
namespace Garvifen.BusinessObjects
{
    public static class QrUids
    {
        public const int ReceiptSavedCityQR = 3063;
    }
}
