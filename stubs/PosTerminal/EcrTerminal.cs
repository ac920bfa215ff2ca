/*
 * STAND-IN for the Windows ECR COM library (ECRcommX) and the bank card terminal behind it: a
 * device, so it is not rebuilt. The POS drivers (001 PosTerminal) call these members in place of
 * the library's. One terminal answers per address (a COM port number, or an IP address and port
 * that parse), in this process; opening any other address fails.
 * A sale is approved when its amount (with the additional amount) is above 0 and at most
 * ApprovalLimit (5000.00), and declined with response code 51 otherwise. Confirm adds the last
 * approved sale to the day's sales; Settlement reports the day's count and total and starts a new
 * day. Progress of a sale is raised through Progress.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;

namespace Ecr.StandIn
{
    public enum EcrProgress
    {
        WaitingForCard,
        CardRead,
        Authorizing
    }

    public sealed class EcrTerminal
    {
        public const decimal ApprovalLimit = 5000m;
        public const string Approved = "00";
        public const string Declined = "51";

        /// <summary>The day's confirmed sales of each terminal, by address.</summary>
        private static readonly ConcurrentDictionary<string, List<decimal>> Days = new();

        private string _address;
        private decimal? _pendingSale;
        private volatile bool _aborted;

        public event Action<EcrProgress> Progress;

        public bool IsOpen => _address != null;

        public string Model { get; private set; }

        public string SerialNumber { get; private set; }

        public string ResponseCode { get; private set; }

        public int DayCount { get; private set; }

        public decimal DayTotal { get; private set; }

        /// <summary>Opens the terminal on COM port comPort (1 to 255).</summary>
        public bool OpenSerial(int comPort, string model)
            => comPort is > 0 and < 256 && Attach($"COM{comPort}", model);

        /// <summary>Opens the terminal at host:port; the host must be an IP address.</summary>
        public bool OpenTcp(string host, string port, string model)
            => IPAddress.TryParse(host?.Trim(), out var ip)
               && int.TryParse(port, NumberStyles.None, CultureInfo.InvariantCulture, out var p) && p is > 0 and < 65536
               && Attach($"{ip}:{p}", model);

        private bool Attach(string address, string model)
        {
            _address = address;
            Model = model;
            // A serial number of its own for each address, the same in every run (string hash codes differ between processes).
            SerialNumber = BitConverter.ToUInt32(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.ASCII.GetBytes(address))).ToString("D10", CultureInfo.InvariantCulture);
            Days.TryAdd(address, new List<decimal>());
            return true;
        }

        public void Close()
        {
            _address = null;
            _pendingSale = null;
        }

        public bool Ping() => IsOpen;

        /// <summary>Runs a sale; returns the response code (00 approved, 51 declined), or null if not open or aborted.</summary>
        public string Purchase(decimal amount, decimal additionalAmount, int merchantIndex)
        {
            ResponseCode = null;
            if (!IsOpen)
            {
                return null;
            }

            _aborted = false;
            Progress?.Invoke(EcrProgress.WaitingForCard);
            if (_aborted)
            {
                return null;
            }

            Progress?.Invoke(EcrProgress.CardRead);
            Progress?.Invoke(EcrProgress.Authorizing);

            var total = amount + additionalAmount;
            var approved = total > 0 && total <= ApprovalLimit;
            _pendingSale = approved ? total : null;
            return ResponseCode = approved ? Approved : Declined;
        }

        /// <summary>Books the last approved sale into the day; false when there is none.</summary>
        public bool Confirm()
        {
            if (!IsOpen || _pendingSale is not { } sale)
            {
                return false;
            }

            var day = Days[_address];
            lock (day)
            {
                day.Add(sale);
            }

            _pendingSale = null;
            return true;
        }

        public void Abort()
        {
            _aborted = true;
            _pendingSale = null;
        }

        /// <summary>Closes the day: DayCount and DayTotal hold its sales, and the next day starts empty.</summary>
        public bool Settlement(int merchantIndex)
        {
            if (!IsOpen)
            {
                return false;
            }

            var day = Days[_address];
            lock (day)
            {
                DayCount = day.Count;
                DayTotal = day.Sum();
                day.Clear();
            }

            return true;
        }
    }
}
