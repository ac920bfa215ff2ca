/*
 * A device the kiosk probes and opens: whether it is initialized, whether the last search found
 * it, its model and serial, and closing it.
 */
namespace Interfaces.Device
{
    public interface IDevice
    {
        bool IsInitialized { get; }

        /// <summary>
        /// Null until a search has run; the search managers write the result here.
        /// </summary>
        bool? IsFound { get; set; }

        string GetModel();

        string GetSerial();

        void Close();
    }
}
