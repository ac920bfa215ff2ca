/*
 * The kiosk's map picture as the server sends it, kept as raw bytes.
 */
namespace Garvifen.BusinessObjects.Map
{
    public class KioskMap
    {
        public byte[] Data { get; set; }
    }
}
