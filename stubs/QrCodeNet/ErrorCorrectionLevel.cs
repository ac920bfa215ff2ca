/*
 * Stand-in for the QrCode.Net library (namespace Gma.QrCodeNet.Encoding), which no registry serves:
 * its error correction levels, the type of the printers' QR setting (PrintersSettings,
 * UpdateConfigurationCommand). The printers map it onto QRCoder's ECCLevel.
 */
namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }
}
