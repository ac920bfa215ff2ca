/*
 * Plain stand-in for DotRas, which no registry serves: the members the Windows network device
 * manager and its modem interface (020) call. Remote Access (dial-up) is a service of the Windows
 * host, not rebuilt here: this host has no RAS devices and no active connections, a phone book
 * keeps its entries in memory, and a dial fails with a RasException.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;

namespace DotRas
{
    public enum RasDeviceType
    {
        Modem,
        PPPoE
    }

    public enum RasPhoneBookType
    {
        User
    }

    public enum RasEncryptionType
    {
        Optional
    }

    public class RasException : Exception
    {
        public RasException(string message, int errorCode = 0) : base(message) => ErrorCode = errorCode;

        public int ErrorCode { get; }
    }

    public class RasDevice
    {
        public RasDevice(string name, RasDeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; }
        public RasDeviceType DeviceType { get; }

        /// <summary>No RAS service on this host: no devices.</summary>
        public static ReadOnlyCollection<RasDevice> GetDevices() => new(Array.Empty<RasDevice>());
    }

    public sealed class RasHandle : IDisposable
    {
        public bool IsInvalid { get; private set; }
        public bool IsClosed { get; private set; }

        public void Close() => IsClosed = true;

        public void Dispose()
        {
            IsClosed = true;
            IsInvalid = true;
        }
    }

    public class RasLinkStatistics
    {
        public long BytesTransmitted { get; init; }
        public long BytesReceived { get; init; }
        public long LinkSpeed { get; init; }
    }

    public class RasConnection
    {
        public RasDevice Device { get; init; }
        public RasHandle Handle { get; init; }
        public string EntryName { get; init; }

        /// <summary>No RAS service on this host: no active connections.</summary>
        public static ReadOnlyCollection<RasConnection> GetActiveConnections() => new(Array.Empty<RasConnection>());

        public void HangUp(bool pollForHandleClosed) => HangUp(0, pollForHandleClosed);

        /// <summary>
        /// In this stub HangUp only marks the handle closed and ignores the timeout and the polling
        /// flag, unlike DotRas, which ends the connection through the RAS service.
        /// </summary>
        public void HangUp(int timeoutMilliseconds, bool pollForHandleClosed) => Handle?.Close();

        /// <summary>
        /// Both statistics calls give zero counters and zero speed here, where DotRas reads them
        /// from the live link.
        /// </summary>
        public RasLinkStatistics GetLinkStatistics() => new();

        public RasLinkStatistics GetConnectionStatistics() => new();
    }

    public class RasConnectionEventArgs : EventArgs
    {
        public RasConnectionEventArgs(RasConnection connection) => Connection = connection;

        public RasConnection Connection { get; }
    }

    /// <summary>Raises nothing: no connection comes up or drops without RAS.</summary>
    public class RasConnectionWatcher
    {
        public bool EnableRaisingEvents { get; set; }

        public event EventHandler<RasConnectionEventArgs> Connected;
        public event EventHandler<RasConnectionEventArgs> Disconnected;
    }

    public class RasEntryOptions
    {
        public bool RequireEncryptedPassword { get; set; }
        public bool PreviewDomain { get; set; }
        public bool RequirePap { get; set; }
        public bool RequireSpap { get; set; }
        public bool RequireChap { get; set; }
        public bool RequireMSChap { get; set; }
        public bool RequireMSChap2 { get; set; }
        public bool RemoteDefaultGateway { get; set; }
        public bool CustomScript { get; set; }
        public bool DisableLcpExtensions { get; set; }
        public bool DoNotNegotiateMultilink { get; set; }
        public bool ModemLights { get; set; }
        public bool PreviewPhoneNumber { get; set; }
        public bool RequireDataEncryption { get; set; }
        public bool RequireMSEncryptedPassword { get; set; }
        public bool ShowDialingProgress { get; set; }
        public bool SharePhoneNumbers { get; set; }
        public bool SharedPhoneNumbers { get; set; }
    }

    public class RasEntry
    {
        private NetworkCredential _credentials;

        public RasEntry(string name) => Name = name;

        public string Name { get; }
        public RasDevice Device { get; set; }
        public string PhoneNumber { get; set; }
        public RasEntryOptions Options { get; } = new();
        public RasEncryptionType EncryptionType { get; set; }
        public int IdleDisconnectSeconds { get; set; }
        public int RedialPause { get; set; }
        public int RedialCount { get; set; }

        public static RasEntry CreateDialUpEntry(string name, string phoneNumber, RasDevice device) =>
            new(name) { PhoneNumber = phoneNumber, Device = device };

        /// <summary>
        /// The credentials stay only in this entry object, unlike DotRas, which stores them with
        /// the system for the entry.
        /// </summary>
        public bool UpdateCredentials(NetworkCredential credentials)
        {
            _credentials = credentials;
            return true;
        }

        public NetworkCredential GetCredentials() => _credentials;

        /// <summary>The entry lives in its phone book's memory; there is nothing more to write.</summary>
        public bool Update() => true;
    }

    public class RasEntryCollection : Collection<RasEntry>
    {
        public int RemoveWhere(Predicate<RasEntry> match)
        {
            int removed = 0;
            for (int i = Count - 1; i >= 0; i--)
            {
                if (match(this[i]))
                {
                    RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }
    }

    public class RasPhoneBook
    {
        public string Path { get; private set; }
        public RasEntryCollection Entries { get; } = new();

        /// <summary>
        /// The phone book type is ignored and the path is a file in the temp folder, unlike DotRas,
        /// which gives the user's phone book under the profile's application data.
        /// </summary>
        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType) =>
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rasphone.pbk");

        /// <summary>
        /// Only the path is recorded: no file is read, so Entries hold only what is added in this
        /// process, unlike DotRas, which loads the entries from the phone book file.
        /// </summary>
        public void Open(string path) => Path = path;
    }

    public class RasDialer
    {
        public string EntryName { get; set; }
        public string PhoneNumber { get; set; }
        public NetworkCredential Credentials { get; set; }

        /// <summary>Dialing needs the host's RAS service, which this host does not have.</summary>
        public RasHandle Dial() => throw new RasException($"Cannot dial {EntryName}: no Remote Access Service on this host", 633);
    }
}
