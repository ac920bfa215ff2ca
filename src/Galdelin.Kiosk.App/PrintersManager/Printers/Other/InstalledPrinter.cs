/*
 * Lists and looks up the printers installed on the host and hands files to them, choosing the
 * mechanism per OS. On Windows it queries WMI Win32_Printer and runs print; elsewhere it runs
 * lpstat and lp through /bin/sh. Instances are plain property holders: the listing and lookup
 * methods fill only name, driver, port, offline flag and status text, and the enum state
 * properties keep their Unknown defaults. On the shell side a queue is any output line that starts
 * with "printer", and its second space-separated word is the name. Every name or path spliced into
 * a shell command line goes through EscapeShellArg first, and the static methods share no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using Interfaces.Printers.Enum;
using Interfaces.Printers;


namespace PrintersManager.Printers.Other
{
    public class InstalledPrinter : IInstalledPrinter
    {
        public string Name { get; set; }
        public string DriverName { get; set; }
        public string PortName { get; set; }
        /// <summary>
        /// These three enum properties start as Unknown and none of the methods here assign them,
        /// so printers built by GetList or GetPrinter always report Unknown.
        /// </summary>
        public WinPrinterState PrinterState { get; set; } = WinPrinterState.Unknown;
        public ExtendedPrinterStatus ExtendedPrinterStatus { get; set; } = ExtendedPrinterStatus.Unknown;
        private ErrorState errorState;

        public ErrorState ErrorState
        {
            get => errorState;
            set => errorState = value;
        }
        public PrinterStatus PrinterStatus { get; set; } = PrinterStatus.Unknown;
        public bool IsOffline { get; set; }
        /// <summary>
        /// Free-form text: on Windows the PrinterStatus or Status value from WMI, on other
        /// platforms the whole matching lpstat line.
        /// </summary>
        public string Status { get; set; }
        public int ClientPrintSchemaVersion { get; set; }

        /// <summary>
        /// Every platform other than Windows is treated as having lpstat, so all non-Windows hosts
        /// take the shell path.
        /// </summary>
        public static List<IInstalledPrinter> GetList()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return GetPrintersWindows();
            else
                return GetPrintersLinux();
        }

        /// <summary>
        /// Builds one entry per Win32_Printer instance with only name, driver and port; a missing
        /// WMI property becomes null through the ?.ToString() calls, and IsOffline and Status stay
        /// at their defaults.
        /// </summary>
        private static List<IInstalledPrinter> GetPrintersWindows()
        {
            var localPrinters = new List<IInstalledPrinter>();
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
            var collection = searcher.Get();

            foreach (var printer in collection.OfType<ManagementObject>())
            {
                var installedPrinter = new InstalledPrinter()
                {
                    Name = printer["Name"]?.ToString(),
                    DriverName = printer["DriverName"]?.ToString(),
                    PortName = printer["PortName"]?.ToString()
                };
                localPrinters.Add(installedPrinter);
            }

            collection.Dispose();
            searcher.Dispose();
            return localPrinters;
        }

        private static List<IInstalledPrinter> GetPrintersLinux()
        {
            var localPrinters = new List<IInstalledPrinter>();
            // Only standard output is redirected and only the queue name is recorded, so entries
            // listed this way have null driver and port.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/sh",
                    Arguments = "-c \"lpstat -p\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            try
            {
                process.StandardInput.Close();
            }
            catch
            {

            }
            while (!process.StandardOutput.EndOfStream)
            {
                var line = process.StandardOutput.ReadLine();
                // lpstat -p prints one line per queue such as "printer Office is idle.", so the
                // second word is taken as the name; any line not beginning with "printer" is
                // skipped.
                if (line.StartsWith("printer"))
                {
                    var words = line.Split(' ');
                    localPrinters.Add(new InstalledPrinter() {Name = words[1]});
                }
            }

            process.WaitForExit();
            process.Dispose();
            return localPrinters;
        }

        /// <summary>
        /// The started process is neither awaited nor checked, so a non-zero exit of print or lp
        /// raises nothing here. On Windows, ArgumentList keeps the name and the path as one
        /// argument each even when they contain spaces; elsewhere both are single-quoted into an lp
        /// -d command line run by /bin/sh.
        /// </summary>
        public static void Print(string printerName, string filePath)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var startInfo = new ProcessStartInfo("print");
                startInfo.ArgumentList.Add("/D:" + printerName);
                startInfo.ArgumentList.Add(filePath);
                Process.Start(startInfo)?.Dispose();
            }
            else
            {
                Process.Start("/bin/sh", new[] { "-c", "lp -d " + EscapeShellArg(printerName) + " " + EscapeShellArg(filePath) })?.Dispose();
            }
        }

        /// <summary>
        /// Retrieves detailed information about an installed printer by its name.
        /// Works across Windows and Linux platforms.
        /// </summary>
        /// <param name="name">The exact name of the printer to query.</param>
        /// <returns>An <see cref="IInstalledPrinter"/> instance populated with the printer’s
        /// device name, driver, port, and status information; or <c>null</c> if the printer
        /// is not found or an error occurs.</returns>
        /// <remarks>
        /// <para><b>Windows:</b> Uses WMI queries against <c>Win32_Printer</c> to retrieve properties such as
        /// <c>Name</c>, <c>DriverName</c>, <c>PortName</c>, <c>WorkOffline</c>, and <c>PrinterStatus</c>.</para>
        /// <para><b>Linux:</b> Executes <c>lpstat -p</c> within a shell process to obtain printer status and offline state.</para>
        /// <para>All errors are logged via <see cref="Serilog.Log"/> and the method safely returns <c>null</c> on failure.</para>
        /// </remarks>
        public static IInstalledPrinter GetPrinter(string name)
        {
            // Blank or null names return null without touching WMI or the shell, the same result
            // as a printer that does not exist.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Every comparison below uses the trimmed name, so " Office " finds Office.
            var search = name.Trim();

            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Prepares the name for a single-quoted WQL literal by doubling backslashes
                    // and backslash-escaping single quotes, so \\srv\Q becomes \\\\srv\\Q and Bob's becomes Bob\'s.
                    var escapedName = search.Replace("\\", "\\\\").Replace("'", "\\'");
                    var wmiQuery = "SELECT * FROM Win32_Printer WHERE Name = '" + escapedName + "'";

                    using (var searcher = new ManagementObjectSearcher(wmiQuery))
                    {
                        // The first WMI match is returned at once; any further instances with the
                        // same name are ignored.
                        foreach (var printer in searcher.Get().OfType<ManagementObject>())
                        {
                            // WorkOffline counts as false when WMI returns null; Status takes the
                            // PrinterStatus value as text and falls back to the Status string only
                            // when that is null.
                            var ip = new InstalledPrinter
                            {
                                Name = printer["Name"]?.ToString(),
                                DriverName = printer["DriverName"]?.ToString(),
                                PortName = printer["PortName"]?.ToString(),
                                IsOffline = Convert.ToBoolean(printer["WorkOffline"] ?? false),
                                Status = printer["PrinterStatus"]?.ToString() ?? printer["Status"]?.ToString()
                            };

                            try
                            {
                                if (printer.Properties["DetectedErrorState"] != null)
                                {
                                    string detected = printer["DetectedErrorState"]?.ToString();
                                }
                                if (printer.Properties["ExtendedPrinterStatus"] != null)
                                {
                                    string extended = printer["ExtendedPrinterStatus"]?.ToString();
                                }
                            }
                            catch
                            {

                            }

                            return ip;
                        }

                        // Reached only when the exact WQL query returned nothing. Every printer is
                        // enumerated and compared after trimming, ignoring case, so a stored name
                        // with stray spaces or different casing is still found.
                        using (var enumSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
                        {
                            foreach (var printer in enumSearcher.Get().OfType<ManagementObject>())
                            {
                                var printerName = printer["Name"]?.ToString();
                                if (!string.IsNullOrEmpty(printerName) && string.Equals(printerName.Trim(), search, StringComparison.OrdinalIgnoreCase))
                                {
                                    var ip = new InstalledPrinter
                                    {
                                        Name = printerName,
                                        DriverName = printer["DriverName"]?.ToString(),
                                        PortName = printer["PortName"]?.ToString(),
                                        IsOffline = Convert.ToBoolean(printer["WorkOffline"] ?? false),
                                        Status = printer["PrinterStatus"]?.ToString() ?? printer["Status"]?.ToString()
                                    };
                                    return ip;
                                }
                            }
                        }

                        // Neither the exact query nor the full scan matched.
                        return null;
                    }
                }
                else
                {

                    // The name is single-quoted for the shell and then placed inside the
                    // double-quoted -c argument, so for Office the arguments read -c "lpstat -p
                    // 'Office'".
                    var escaped = EscapeShellArg(search);
                    var args = $"-c \"lpstat -p {escaped}\"";

                    using (var process = new Process())
                    {
                        process.StartInfo = new ProcessStartInfo
                        {
                            FileName = "/bin/sh",
                            Arguments = args,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        };

                        process.Start();
                        try
                        {
                            process.StandardInput.Close();
                        }
                        catch
                        {

                        }

                        // Standard output is read to the end before WaitForExit, so a full pipe
                        // cannot leave the child blocked while this thread waits for it to exit.
                        var outText = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();

                        if (!string.IsNullOrWhiteSpace(outText))
                        {
                            var lines = outText.Split(new[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var l in lines)
                            {
                                var trimmed = l.Trim();
                                // Uses the same line format as GetPrintersLinux, but each line is
                                // trimmed first, matched without regard to case, and its name must
                                // also equal the searched name.
                                if (trimmed.StartsWith("printer", StringComparison.OrdinalIgnoreCase))
                                {
                                    var parts = trimmed.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                    if (parts.Length >= 2)
                                    {
                                        var lpName = parts[1];

                                        if (string.Equals(lpName, search, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // The whole trimmed line becomes Status, and IsOffline
                                            // is true only if the line contains "disabled" in any
                                            // case, so "printer Office disabled since ..." gives
                                            // IsOffline true. lpstat -p gives no driver or port,
                                            // so both stay null.
                                            var statusText = trimmed.Length > 0 ? trimmed : null;
                                            var isDisabled = trimmed.IndexOf("disabled", StringComparison.OrdinalIgnoreCase) >= 0;
                                            return new InstalledPrinter
                                            {
                                                Name = lpName,
                                                DriverName = null,
                                                PortName = null,
                                                IsOffline = isDisabled,
                                                Status = statusText
                                            };
                                        }
                                    }
                                }
                            }
                        }

                        // Fallback for when the filtered output had no matching line: it lists all
                        // queues and applies the same name, status and disabled rules to each line
                        // as it is read.
                        using (var p2 = new Process())
                        {
                            p2.StartInfo = new ProcessStartInfo
                            {
                                FileName = "/bin/sh",
                                Arguments = "-c \"lpstat -p\"",
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                UseShellExecute = false,
                                CreateNoWindow = true
                            };

                            p2.Start();
                            try
                            {
                                p2.StandardInput.Close();
                            }
                            catch
                            {

                            }

                            while (!p2.StandardOutput.EndOfStream)
                            {
                                var line = p2.StandardOutput.ReadLine();
                                if (string.IsNullOrWhiteSpace(line)) continue;

                                var trimmed = line.Trim();
                                if (!trimmed.StartsWith("printer", StringComparison.OrdinalIgnoreCase)) continue;

                                var parts = trimmed.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                if (parts.Length < 2)
                                    continue;

                                var candidateName = parts[1];
                                if (!string.Equals(candidateName, search, StringComparison.OrdinalIgnoreCase))
                                    continue;

                                var statusText = trimmed;
                                var isDisabled = trimmed.IndexOf("disabled", StringComparison.OrdinalIgnoreCase) >= 0;
                                return new InstalledPrinter
                                {
                                    Name = candidateName,
                                    DriverName = null,
                                    PortName = null,
                                    IsOffline = isDisabled,
                                    Status = statusText
                                };
                            }

                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The logging call is wrapped so a failing logger cannot escape; any error
                // therefore ends as null, the same result as a printer that was not found.
                try
                {
                    Serilog.Log.Error(ex, "InstalledPrinter.GetPrinter failed");
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Escapes a shell argument by wrapping it in single quotes and escaping
        /// embedded single quotes using UNIX shell quoting rules.
        /// </summary>
        /// <param name="s">The string to escape.</param>
        /// <returns>
        /// A safely quoted shell argument suitable for insertion into a command line executed via <c>/bin/sh -c</c>.
        /// </returns>
        /// <remarks>
        /// Example: <c>McDonald's</c> becomes <c>'McDonald'\'s'</c>.
        /// </remarks>
        private static string EscapeShellArg(string s)
        {
            // Each embedded quote closes the quoted run, adds an escaped quote and reopens the
            // run; null is treated as empty and yields a bare pair of quotes.
            return "'" + (s ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
