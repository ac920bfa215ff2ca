/*
 * Reads UTC time from public NTP servers and applies it, with a fixed time zone, to the Windows or
 * Linux host clock. SyncSystemTime is the usual entry point. It corrects the time zone first, then
 * asks each server in turn through GetUtcNetworkTimeInternal and passes the first answer to
 * SetSystemTime. SetSystemTime picks the platform path at run time. On Windows it uses the Win32
 * SetSystemTime call. On Linux it uses the clock_settime syscall, falls back to sudo date, and
 * then copies the clock into the hardware clock. All members are static and share only the logger.
 */
using Galdelin.Kiosk.Utilities.Common;
using Serilog;
using ILogger = Serilog.ILogger;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;


namespace Galdelin.Kiosk.Utilities
{
    public class SystemTime
    {
        
        private static readonly ILogger Logger = Log.ForContext(typeof(SystemTime));

        /// <summary>
        /// Sequential layout keeps these eight 16-bit fields in the order the Win32 SYSTEMTIME
        /// structure expects; reordering them would set the wrong parts of the clock.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public short year;
            public short month;
            public short dayOfWeek;
            public short day;
            public short hour;
            public short minute;
            public short second;
            public short milliseconds;
        }
        private const int CLOCK_REALTIME = 0;
        /// <summary>
        /// Two 64-bit fields, matching struct timespec as laid out on 64-bit Linux.
        /// </summary>
        private struct Timespec
        {
            public long tv_sec;  // Секунди
            public long tv_nsec; // Нанесекунди
        }

        #region Common

        /// <summary>
        /// Win32 reads the fields as UTC and needs the system-time privilege; a false result means
        /// the clock was not changed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetSystemTime(ref SYSTEMTIME systemTime);

        /// <summary>
        /// Returns 0 on success and -1 on failure; SetLastError lets Marshal.GetLastWin32Error
        /// report errno afterwards.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int clock_settime(int clk_id, ref Timespec tp);

        /// <summary>
        /// Runs tzutil and blocks until it exits. It only works where tzutil.exe exists, which
        /// means Windows.
        /// </summary>
        public static void SetSystemTimeZone(string timeZoneId)
        {

            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = "tzutil.exe",
                ArgumentList = { "/s", timeZoneId },
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            using var process = Process.Start(psi);
            if (process != null)
            {
                process.WaitForExit();
                // TimeZoneInfo.Local is cached per process, so without this the later log and any
                // ToLocalTime call would still use the old zone.
                TimeZoneInfo.ClearCachedData();
            }
        }

        public static void SyncTimeZone()
        {
            // The two checks are independent; on any other OS no time zone work is done.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) SyncWindowsTimeZone();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) SyncLinuxTimeZone();
        }

        /// <summary>
        /// The Windows path copies the fields as UTC whatever the DateTime Kind is. The Linux path
        /// converts through DateTimeOffset, which honours Kind. A Utc value from GetUtcNetworkTime
        /// therefore behaves the same on both.
        /// </summary>
        public static bool SetSystemTime(DateTime dateTime)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return SetWindowsSystemTime(dateTime);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return SetLinuxSystemTime(dateTime);

            Logger.Error("OS не підтримує оновлення часу.");

            return false;
        }

        /// <summary>
        /// The order matters. Time sync is stopped first so it cannot overwrite the new time. The
        /// RTC mode is changed next, because that step readjusts the system clock from the RTC. The
        /// explicit SetSystemTime then sets the final value. Only that last result is returned; the
        /// RTC step's result is ignored.
        /// </summary>
        public static bool SetSystemTimeWithSetRtcToLocalTime(DateTime dateTime, bool stopSytemTimeService = false)
        {
            if (stopSytemTimeService) StopSytemTimeService();

            SetRtcToLocalTime();

            return SetSystemTime(dateTime);
        }

        private static bool SetRtcToLocalTime()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // set-local-rtc 1 makes the hardware clock hold local time, and
                // --adjust-system-clock reloads the system clock from it.
                var (success, output, error) = BashHelper.RunSudoCommand("timedatectl set-local-rtc 1 --adjust-system-clock", "<sudo-password>");
                Logger.Information(output + Environment.NewLine + error);
                return success;
            }

            // Non-Linux platforms do nothing here and report false.
            return false;
        }

        public static void StopSytemTimeService()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // systemctl stop lasts only until the next boot, and its success is only logged,
                // never returned.
                var (_, output, error) = BashHelper.RunSudoCommand("systemctl stop systemd-timesyncd", "<sudo-password>");
                Logger.Information(output + Environment.NewLine + error);
            }
        }

        /// <summary>
        /// Servers are tried in order and the first non-null answer wins. Each attempt may block on
        /// DNS plus up to the 3-second receive timeout. Null means every server failed.
        /// </summary>
        public static DateTime? GetUtcNetworkTime()
        {
            string[] ntpServers = new[] { "time.windows.com", "pool.ntp.org" };

            foreach (string ntpServer in ntpServers)
            {
                Logger.Information($"Отримання часу з {ntpServer}");
                DateTime? dateTime = GetUtcNetworkTimeInternal(ntpServer);
                if (dateTime != null)
                {
                    return dateTime.Value;
                }
                Logger.Information($"Не вдалося отримати час з {ntpServer}");
            }

            return null;
        }

        public static DateTime? GetLocalNetworkTime()
        {
            DateTime? dateTime = GetUtcNetworkTime();
            if (dateTime == null) return null;

            // Converts with the process's current TimeZoneInfo.Local, so call it after any zone
            // change has cleared the cache.
            return dateTime.GetValueOrDefault().ToLocalTime();
        }

        public static void SyncSystemTime()
        {
            Logger.Information("Синхронізація часу...");

            // The zone is fixed before the clock is set, so anything local derived afterwards uses
            // the corrected zone.
            SyncTimeZone();

            DateTime? dateTime = GetUtcNetworkTime();

            // If no server answers, the clock is left untouched and only the per-server failures
            // have been logged.
            if (dateTime != null)
            {
                bool success = SetSystemTime(dateTime.Value);

                if (success)
                {
                    Logger.Information("Час успішно встановлено.");
                }
                else
                {
                    Logger.Information("Не вдалося синхроніхувати час.");
                }
            }
        }

        private static DateTime? GetUtcNetworkTimeInternal(string ntpServer)
        {
            try
            {
                // NTP message size - 48 bytes (RFC 2030)
                var ntpData = new byte[48];

                //NTP Request header, 
                //The first byte contains the version number (4), 
                //mode (3), and leap indicator (0).
                ntpData[0] = 0x1B;

                //Setting all other 47 bytes to 0…
                for (int i = 1; i < 48; i++)
                    ntpData[i] = 0;

                //Create a UDP socket, convert a hostname into an IP address 
                //by using the Dns class, and create a new endpoint 
                //that you can use when creating the socket.
                var addresses = Dns.GetHostEntry(ntpServer).AddressList;
                // Only the first resolved address is used. DNS, connect and timeout errors all
                // fall through to the catch and yield null.
                var ipEndPoint = new IPEndPoint(addresses[0], 123);
                using Socket socket = new Socket(ipEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

                //The UDP port number assigned to NTP is 123
                socket.Connect(ipEndPoint);

                //Stops code hang if NTP is blocked
                socket.ReceiveTimeout = 3000;

                socket.Send(ntpData);
                // Receive overwrites the request buffer with the reply, so offsets 40 to 47 now
                // hold the server's transmit timestamp.
                socket.Receive(ntpData);
                socket.Close();

                //The transmit timestamp is sent from the server 
                //to the client containing the time of the servers reply
                ulong intPart = BitConverter.ToUInt32(ntpData, 40);
                // BitConverter reads in host order, which is little-endian on common hosts, while
                // NTP sends big-endian, hence the swaps below.
                ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

                //Swaps the Endianness of intParts to correctly transform to a DateTime
                intPart = SwapEndianness(intPart);
                // In the sum below the fraction counts in units of 1/2^32 seconds. For example,
                // fractPart 0x80000000 gives 2147483648 × 1000 / 4294967296 = 500 ms. The products
                // fit in a ulong.
                fractPart = SwapEndianness(fractPart);

                //Uses intParts and fractPart to compute the milliseconds from January 1, 1900
                var milliseconds = (intPart * 1000ul) + ((fractPart * 1000ul) / 0x100000000L);

                //**UTC** time
                var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                            .AddMilliseconds((long)milliseconds);
                return networkDateTime;

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Reverses the four bytes of the low 32 bits and drops any higher bits; for example
        /// 0x11223344 becomes 0x44332211.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }

        #endregion

        #region Встановлення часу Windows

        private static bool SetWindowsSystemTime(DateTime dateTime)
        {
            // dayOfWeek stays 0, which Win32 SetSystemTime ignores. Kind is not consulted, so the
            // caller must pass UTC.
            SYSTEMTIME systemTime = new SYSTEMTIME()
            {
                year = Convert.ToInt16(dateTime.Year),
                month = Convert.ToInt16(dateTime.Month),
                day = Convert.ToInt16(dateTime.Day),
                hour = Convert.ToInt16(dateTime.Hour),
                minute = Convert.ToInt16(dateTime.Minute),
                second = Convert.ToInt16(dateTime.Second),
                milliseconds = Convert.ToInt16(dateTime.Millisecond),
            };

            var success = SetSystemTime(ref systemTime);

            Logger.Information("Встановлення часу виконано успішно (Windows).");
            return success;
        }

        private static void SyncWindowsTimeZone()
        {
            string[] targetTimeZoneIds = new[] { "FLE Standard Time", "GTB Standard Time" };

            if (!targetTimeZoneIds.Contains(TimeZoneInfo.Local.Id))
            {
                Logger.Information($"Часовий пояс відрізняється. Поточний пояс: {TimeZoneInfo.Local.Id}");
                Logger.Information($"Встановлення часового поясу: FLE Standard Time");

                SetSystemTimeZone("FLE Standard Time");

                Logger.Information($"Поточний часовий пояс: {TimeZoneInfo.Local.Id}");
            }
            else
            {
                Logger.Information($"Синхронізація часового поясу непотрібна.");
            }
        }

        #endregion

        #region Встановлення часу Linux

        /// <summary>
        /// clock_settime is tried first, and sudo date is the fallback. Only once the system clock
        /// is set is it copied to the RTC. The returned value is the RTC result, so a failed
        /// hwclock reports false even though the clock changed.
        /// </summary>
        private static bool SetLinuxSystemTime(DateTime time)
        {
            bool success = false;
            try
            {
                success = ClockSettimeLinux(time);
                if (!success) success = SetDateLinux(time);
                if (success)
                {
                    Logger.Information("Оновлюємо RTC...");
                    success = UpdateRTCLinux();
                    Logger.Information($"RTC {(success ? string.Empty : "НЕ ")}оновлено.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Помилка при встановленні часу в Linux: {ex.Message}");
            }
            return success;
        }

        private static void SyncLinuxTimeZone()
        {
            string targetZoneId = "Europe/Kyiv";
            // Either zone counts as correct. Any other value, including "Unknown" from a failed
            // lookup, triggers a reset to Europe/Kyiv.
            string[] targetTimeZoneIds = new[] { "Europe/Kyiv", "Europe/Bucharest" };

            var tz = GetLinuxTimeZoneId();
            if (!targetTimeZoneIds.Contains(tz))
            {
                Logger.Information($"Часовий пояс відрізняється. Поточний пояс: {tz}");
                Logger.Information($"Встановлення часового поясу: {targetZoneId}");

                SetLinuxTimeZone(targetZoneId);
            }
            else
            {
                Logger.Information($"Синхронізація часового поясу непотрібна.");
            }
        }

        /// <summary>
        /// Resolves the /etc/localtime symlink and strips the zoneinfo prefix. For example,
        /// /usr/share/zoneinfo/Europe/Kyiv becomes Europe/Kyiv. Any other result or failure returns
        /// "Unknown".
        /// </summary>
        static string GetLinuxTimeZoneId()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "readlink",
                    ArgumentList = { "-f", "/etc/localtime" },
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = Process.Start(psi);

                try { process.StandardInput.Close(); } catch { }

                // Reading stdout before WaitForExit keeps a full pipe from blocking the child
                // process.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    var error = process.StandardError.ReadToEnd();
                    Logger.Error($"Не вдалося отримати часовий пояс Linux: {error}");
                    return "Unknown";
                }

                const string prefix = "/usr/share/zoneinfo/";
                if (output.StartsWith(prefix))
                    return output.Substring(prefix.Length);

                // Якщо readlink повернув щось інше — для діагностики
                Logger.Warning($"Непередбачуваний формат readlink: {output}");
                return "Unknown";
            }
            catch (Exception ex)
            {
                Logger.Error($"Виняток при отриманні часового поясу: {ex.Message}");
                return "Unknown";
            }
        }

        /// <summary>
        /// The zone file is checked first so a wrong id never replaces the link. sudo -n fails
        /// instead of prompting when a password is needed, and ln -sf replaces any existing
        /// /etc/localtime.
        /// </summary>
        static void SetLinuxTimeZone(string timeZoneId)
        {
            try
            {
                string zoneFile = $"/usr/share/zoneinfo/{timeZoneId}";
                if (!File.Exists(zoneFile))
                {
                    Logger.Error($"Файл часового поясу не знайдено: {zoneFile}");
                    return;
                }

                var psi = new ProcessStartInfo
                {
                    FileName = "sudo",
                    ArgumentList = { "-n", "ln", "-sf", zoneFile, "/etc/localtime" },
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = Process.Start(psi);

                try { process.StandardInput.Close(); } catch { }

                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    var error = process.StandardError.ReadToEnd();
                    Logger.Error($"Помилка встановлення часового поясу: {error}");
                }
                else
                {
                    Logger.Information($"Часовий пояс встановлено на {timeZoneId}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Виняток під час зміни часового поясу: {ex.Message}");
            }
        }

        private static bool ClockSettimeLinux(DateTime time)
        {
            try
            {
                Logger.Information("ClockSettimeLinux");

                // Only whole seconds are passed and tv_nsec is 0, so 12:00:00.750 is set as
                // 12:00:00.
                var newTime = new Timespec
                {
                    tv_sec = new DateTimeOffset(time).ToUnixTimeSeconds(),
                    tv_nsec = 0
                };

                int result = clock_settime(CLOCK_REALTIME, ref newTime);
                if (result == 0)
                {
                    Logger.Information($"Час успішно змінено");
                    return true;
                }
                else
                {
                    // On Linux this reports the errno saved from clock_settime, for example when
                    // the process lacks permission to set the clock.
                    Logger.Error($"Помилка: {Marshal.GetLastWin32Error()}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Помилка при зміні системного часу: {ex.Message}");
            }

            Logger.Information("ClockSettimeLinux_end");

            return false;
        }

        private static bool SetDateLinux(DateTime time)
        {
            long unixTime = new DateTimeOffset(time).ToUnixTimeSeconds();

            // GNU date reads @N as N seconds since the Unix epoch; -n keeps sudo from waiting for
            // a password.
            return BashHelper.RunCommand($"sudo -n date --set @{unixTime}");
        }

        private static bool UpdateRTCLinux()
        {
            // Copies the current system clock into the hardware clock so the time survives a
            // reboot.
            return BashHelper.RunCommand("sudo -n hwclock --systohc");
        }

        #endregion

    }

}
