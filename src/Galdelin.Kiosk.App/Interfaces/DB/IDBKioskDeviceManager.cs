/*
 * The kiosk's device records: adding a found device, looking one up by serial, the last serial of
 * a device type, and marking a device removed or last used.
 */
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;

namespace Interfaces.DB
{
    /// <summary>
    /// Each blocking method has an async twin whose last parameter is an optional CancellationToken
    /// named token, except the first add overload, which names it cancellationToken.
    /// </summary>
    public interface IDBKioskDeviceManager
    {
        /// <summary>
        /// Both async add overloads share their first six parameters and their defaults. A call
        /// that fits both binds to this bool form, because C# prefers a method applicable in normal
        /// form over one that needs params expansion. The tuple form is reached only by passing at
        /// least one DeviceType filter, an array, or an argument named token, which only it has.
        /// </summary>
        Task<bool> AddToKioskDevicesAsync(DeviceType deviceType, string? deviceModel, string? deviceSerial, string? deviceDescription, bool checkLastNonEmptySerialNumber = false, string? extraParams = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the added row's id along with the flag. filterType may be empty.
        /// </summary>
        Task<(bool isAdded, int id)> AddToKioskDevicesAsync(DeviceType deviceType, string? deviceModel, string? deviceSerial, string? deviceDescription, bool checkLastNonEmptySerialNumber = false, string? extraParams = null, CancellationToken token = default, params DeviceType[] filterType);
        bool AddToKioskDevices(DeviceType deviceType, string? deviceModel, string? deviceSerial, string? deviceDescription, bool checkLastNonEmptySerialNumber = false, string? extraParams = null);
        /// <summary>
        /// The return is nullable, so a caller must handle a serial that matches no device of that
        /// type.
        /// </summary>
        KioskDevice? GetKioskDevicesBySerial(DeviceType kioskDev, string serial);
        Task<KioskDevice?> GetKioskDevicesBySerialAsync(DeviceType kioskDev, string serial, CancellationToken token = default);
        /// <summary>
        /// getLastNonEmptySerialNumber corresponds to the add methods'
        /// checkLastNonEmptySerialNumber flag. The result is typed as a non-nullable string.
        /// </summary>
        string GetLastSerial(DeviceType deviceType, bool getLastNonEmptySerialNumber = false);
        Task<string> GetLastSerialAsync(DeviceType deviceType, bool getLastNonEmptySerialNumber = false, CancellationToken token = default);
        void SetTimeRemove(DeviceType deviceType);
        Task SetTimeRemoveAsync(DeviceType deviceType, CancellationToken token = default);
        /// <summary>
        /// The device is identified by both its record id and its serial.
        /// </summary>
        void UpdateLastInteractionTime(int kioskDevId, string serial);
        Task UpdateLastInteractionTimeAsync(int kioskDevId, string serial, CancellationToken token = default);
    }
}
