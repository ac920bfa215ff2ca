/*
 * ModemManager's D-Bus objects as Tmds.DBus proxy interfaces: a modem with its 3GPP, USSD and
 * location interfaces and its SIM, the property classes the modem device reads from them, and
 * ModemManager's state and capability numbers.
 */
using Tmds.DBus;

namespace Galdelin.Kiosk.Modules.Connection.DBus.Services.ModemManager1
{
    [DBusInterface("org.freedesktop.ModemManager1.Modem")]
    interface IMMModem : IDBusObject
    {
        /// <summary>
        /// Sends a raw AT command through ModemManager and returns the modem's reply text; the
        /// timeout is in seconds.
        /// </summary>
        Task<string> CommandAsync(string cmd, uint timeout);
        /// <summary>
        /// The handler gets the old state first, then the new one, which is the reverse of
        /// NetworkManager's device signal; disposing the returned object stops the watch.
        /// </summary>
        Task<IDisposable> WatchStateChangedAsync(Action<(MMModemState oldState, MMModemState newState, MMModemStateChangeReason reason)> handler, Action<Exception> onError = null);
        Task<T> GetAsync<T>(string prop);
        /// <summary>
        /// Reads all modem properties in one call, and the Dictionary attribute fills the fields of
        /// ModemProperties by property name.
        /// </summary>
        Task<ModemProperties> GetAllAsync();
    }

    static class ModemExtensions
    {
        public static Task<MMModemState> GetStateAsync(this IMMModem o) => o.GetAsync<MMModemState>("State");
        /// <summary>
        /// Each port is its name paired with ModemManager's numeric port type.
        /// </summary>
        public static Task<(string, uint)[]> GetPortsAsync(this IMMModem o) => o.GetAsync<(string, uint)[]>("Ports");
    }

    /// <summary>
    /// The fields of org.freedesktop.ModemManager1.Modem that the modem device shows.
    /// </summary>
    [Dictionary]
    class ModemProperties
    {
        public IMMSim Sim;
        public MMModemCapability CurrentCapabilities;
        public string Manufacturer;
        public string Model;
        public string Revision;
        public string DeviceIdentifier;
        public string PrimaryPort;
        /// <summary>
        /// Starts empty, so a reply without Ports leaves an empty array instead of null.
        /// </summary>
        public (string, uint)[] Ports = [];
        public MMModemState State;
        /// <summary>
        /// Signal strength as a percentage from 0 to 100, and whether that value is recent.
        /// </summary>
        public (uint, bool) SignalQuality;
    }

    [DBusInterface("org.freedesktop.ModemManager1.Sim")]
    interface IMMSim : IDBusObject
    {
        /// <summary>
        /// The Sim field of ModemProperties arrives as this proxy, built from the SIM's object
        /// path.
        /// </summary>
        Task<ModemSimProperties> GetAllAsync();
    }

    [Dictionary]
    class ModemSimProperties
    {
        public string Imsi;
        public string OperatorIdentifier;
        public string OperatorName;
    }

    [DBusInterface("org.freedesktop.ModemManager1.Modem.Modem3gpp")]
    interface IMMModem3gpp : IDBusObject
    {
        Task<T> GetAsync<T>(string prop);
        Task<Modem3gppProperties> GetAllAsync();
    }

    static class Modem3gppExtensions
    {
        public static Task<string> GetOperatorCodeAsync(this IMMModem3gpp o) => o.GetAsync<string>("OperatorCode");
    }

    [Dictionary]
    class Modem3gppProperties
    {
        public string Imei;
        public string OperatorCode;
        public string OperatorName;
    }

    [DBusInterface("org.freedesktop.ModemManager1.Modem.Modem3gpp.Ussd")]
    interface IMMModemUssd : IDBusObject
    {
        /// <summary>
        /// Starts a USSD session with the given code and returns the network's reply text.
        /// </summary>
        Task<string> InitiateAsync(string command);
        Task CancelAsync();
        Task<T> GetAsync<T>(string prop);
    }

    static class ModemUssdExtensions
    {
        public static Task<MMModem3gppUssdSessionState> GetStateAsync(this IMMModemUssd o) => o.GetAsync<MMModem3gppUssdSessionState>("State");
    }

    [DBusInterface("org.freedesktop.ModemManager1.Modem.Location")]
    interface IMMModemLocation : IDBusObject
    {
        Task<ModemLocationProperties> GetAllAsync();
    }

    [Dictionary]
    class ModemLocationProperties
    {
        /// <summary>Location sources (MMModemLocationSource) to their values.</summary>
        public IDictionary<uint, object> Location = new Dictionary<uint, object>();
    }

    /// <summary>
    /// Signed because Failed is -1; from Enabled (6) upward the modem is enabled, and Connected
    /// (11) is the highest state.
    /// </summary>
    public enum MMModemState : int
    {
        Failed = -1,
        Unknown = 0,
        Initializing = 1,
        Locked = 2,
        Disabled = 3,
        Disabling = 4,
        Enabling = 5,
        Enabled = 6,
        Searching = 7,
        Registered = 8,
        Disconnecting = 9,
        Connecting = 10,
        Connected = 11
    }

    public enum MMModemStateChangeReason : uint
    {
        Unknown = 0,
        UserRequested = 1,
        Suspend = 2,
        Failure = 3
    }

    public enum MMModem3gppUssdSessionState : uint
    {
        Unknown = 0,
        Idle = 1,
        Active = 2,
        UserResponse = 3
    }

    /// <summary>
    /// Bit flags: a modem with GSM/UMTS and LTE reports 4 | 8 = 12, and bit 4 (value 16) has no
    /// member here.
    /// </summary>
    [Flags]
    public enum MMModemCapability : uint
    {
        None = 0,
        Pots = 1 << 0,
        CdmaEvdo = 1 << 1,
        GsmUmts = 1 << 2,
        Lte = 1 << 3,
        Iridium = 1 << 5,
        FiveGnr = 1 << 6,
        Tds = 1 << 7
    }
}
