/*
 * Records the current process ID in a text file and later reads it back to end that process.
 * PidFileHelper writes, parses and deletes the file; PidKiller either kills at once or asks the
 * process to close, waits and then kills it, logging failures through Serilog instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Serilog;
using ILogger = Serilog.ILogger;
using Serilog.Configuration;

namespace Galdelin.Kiosk.CommonExtentions.Pid
{
    public static class PidFileHelper
    {
        public static void WritePid(string path)
        {
            var pid = Process.GetCurrentProcess().Id;
            // Overwrites any existing file with just the decimal ID.
            File.WriteAllText(path, pid.ToString());
        }

        public static int? ReadPid(string path)
        {
            if (!File.Exists(path))
                return null;

            // Surrounding whitespace and newlines are trimmed; a missing file or non-integer text
            // gives null, while read errors still throw.
            var txt = File.ReadAllText(path).Trim();
            if (int.TryParse(txt, out var pid))
                return pid;

            return null;
        }
        public static void DeletePid(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
                // ігноруємо
            }
        }
    }
    public static class PidKiller
    {
        /// <summary>
        /// Captures Log.Logger once when the type initializes, so Serilog must be configured before
        /// PidKiller is first used.
        /// </summary>
        static readonly ILogger _log = Log.Logger;
        /// <summary>
        /// Зчитати PID з файлу та спробувати вбити процес
        /// </summary>
        public static bool KillProcessFromPidFile(string path)
        {
            if (!File.Exists(path))
            {
                _log.Warning($"PID file not found: {path}");
                return false;
            }

            var txt = File.ReadAllText(path).Trim();
            if (!int.TryParse(txt, out var pid))
            {
                _log.Warning($"Invalid PID in file: {txt}");
                return false;
            }

            try
            {
                // GetProcessById throws when no such process is running; the catch turns that into
                // a logged false.
                using var proc = Process.GetProcessById(pid);
                _log.Information($"Found process PID={pid}, killing...");
                proc.Kill();   // той самий ефект, що taskkill /PID x /F
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Error killing process {pid}: {ex.Message}");
                return false;
            }
        }
        public static void ForceClose(int pid, int timeoutMs = 10_000)
        {
            try
            {
                using var proc = Process.GetProcessById(pid);
                bool closed = false;
                // On Windows, CloseMainWindow asks the main window to close and returns false when
                // there is none, which leads straight to Kill.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    closed = proc.CloseMainWindow();
                }
                else 
                {
                    // Linux/macOS
                    Process.Start("kill", $"-TERM {pid}")?.Dispose();
                    // The TERM signal is assumed delivered, so on other platforms the wait below
                    // always runs.
                    closed = true;
                }

                if (closed)
                {
                    // Gives the process timeoutMs, 10 000 ms by default, to exit on its own before
                    // it is killed.
                    if (!proc.WaitForExit(timeoutMs))
                    {
                        proc.Kill();
                    }
                }
                else
                {
                    proc.Kill();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Error closing process {pid}: {ex.Message}");
            }
        }
        public static void ForceCloseFromPidFile(string path, int timeoutMs = 10_000)
        {
            int? pidValue = PidFileHelper.ReadPid(path);
            // A missing file and an unparseable one both end here with the same warning.
            if (pidValue is null)
            {
                _log.Warning($"Invalid PID in file: {path}");
                return;
            }
            ForceClose(pidValue.Value,timeoutMs);
            
        }
    }
}
