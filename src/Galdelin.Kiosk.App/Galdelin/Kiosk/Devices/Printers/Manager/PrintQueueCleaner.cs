/*
 * Lists and cancels print jobs through one of three back ends, chosen on each call. On Windows it
 * first drives System.Printing entirely by reflection, then falls back to the winspool P/Invoke
 * path. Elsewhere it runs the CUPS lpstat and cancel commands. Each public method checks the
 * platform and forwards to a private method, so the paths share only the job-id convention of
 * printer name, hyphen and number. Windows listings return whole description lines whose first
 * token is that id, while the CUPS listing returns only the id. Job-level and queue-level errors
 * are swallowed throughout, so most failures just leave jobs in place.
 */
using Galdelin.Kiosk.Interfaces.Printers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Devices.Printers.Manager;
/// <summary>
/// Holds no state beyond the timeout, so one instance can serve every call; each call opens and
/// releases its own print-server objects or printer handles.
/// </summary>
public class PrintQueueCleaner : IPrintQueueCleaner
{
    /// <summary>
    /// Applies to each external CUPS command on its own, not to a whole operation, and not to the
    /// Windows paths. With the default 10000 ms, cancelling all of five listed jobs can take one
    /// lpstat plus five cancel runs, about 60 seconds at worst.
    /// </summary>
    public int ExternalCommandTimeoutMs { get; set; } = 10000; // default 10s

    #region WinSpool P/Invoke

    /// <summary>
    /// Opens a spooler handle by printer name with a null default pointer; every successful open is
    /// paired with ClosePrinter in a finally block below.
    /// </summary>
    [DllImport("winspool.drv", EntryPoint = "OpenPrinter", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

    [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr hPrinter);

    /// <summary>
    /// Called twice per printer: first with a null buffer and zero size so pcbNeeded reports the
    /// bytes required, then with a buffer of that size to receive pcReturned packed records at the
    /// requested level.
    /// </summary>
    [DllImport("winspool.drv", EntryPoint = "EnumJobs", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumJobs(IntPtr hPrinter, uint FirstJob, uint NoJobs, uint Level, IntPtr pJob, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

    /// <summary>
    /// Used with level 0 and a null job pointer, so only the Command argument matters; the boolean
    /// it returns is not read, so a job that does not cancel is passed over without notice.
    /// </summary>
    [DllImport("winspool.drv", EntryPoint = "SetJob", SetLastError = true)]
    private static extern bool SetJob(IntPtr hPrinter, uint JobId, uint Level, IntPtr pJob, uint Command);

    /// <summary>
    /// Enumerates printers with the same two-call size-then-fill pattern as EnumJobs, with the name
    /// argument passed as null together with the local flag.
    /// </summary>
    [DllImport("winspool.drv", EntryPoint = "EnumPrinters", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumPrinters(uint flags, string name, uint level, IntPtr pPrinterEnum, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

    /// <summary>
    /// These carry the spooler's own values for enumerating local printers and for the cancel
    /// command, and winspool reads them only by value.
    /// </summary>
    private const uint PRINTER_ENUM_LOCAL = 0x2;
    private const uint JOB_CONTROL_CANCEL = 3;

    /// <summary>
    /// Field order, types and the Unicode charset must match the native level-1 job record, because
    /// the loops step through the buffer by Marshal.SizeOf of this struct; an added or reordered
    /// field would misread every record after the first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct JOB_INFO_1
    {
        public uint JobId;
        /// <summary>
        /// The string fields are pointers into native memory; PtrToStructure copies them into
        /// managed strings, which is why the buffer can be freed right after reading.
        /// </summary>
        public string pPrinterName;
        public string pMachineName;
        public string pUserName;
        public string pDocument;
        public string pDatatype;
        public string pStatus;
        public uint Status;
        public uint Priority;
        public uint Position;
        public uint TotalPages;
        public uint PagesPrinted;
        /// <summary>
        /// Embedded by value, so its sixteen bytes count toward the struct size used for stepping
        /// through records.
        /// </summary>
        public SYSTEMTIME Submitted;
    }

    /// <summary>
    /// Only the name is read, but all three fields must stay so the struct size matches the stride
    /// of the native level-4 records.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct PRINTER_INFO_4
    {
        public string pPrinterName;
        public string pServerName;
        public uint Attributes;
    }

    /// <summary>
    /// Eight ushort fields in the order of the native SYSTEMTIME; C# structs default to sequential
    /// layout, so no attribute is needed for the fields to land in place.
    /// </summary>
    private struct SYSTEMTIME
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }

    #endregion

    /// <summary>
    /// Checks the platform on every call; on Windows the helper is not async, so an exception from
    /// it is thrown directly at this call rather than returned as a faulted task.
    /// </summary>
    public Task CancelAllJobsAsync()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return CancelAllJobsCupsAsync();

        return CancelAllJobsWindowsAsync();
    }

    /// <summary>
    /// Entry shape differs by platform: Windows entries are full description lines, CUPS entries
    /// are only the job id token.
    /// </summary>
    public Task<System.Collections.Generic.IEnumerable<string>> ListJobsAsync()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return ListJobsCupsAsync();

        return ListJobsWindowsAsync();
    }

    /// <summary>
    /// jobId is expected to be the first token of a listed entry, such as Office-17; on Windows a
    /// bare number also works and matches on whichever printer has it first.
    /// </summary>
    public Task CancelJobAsync(string jobId)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return CancelJobCupsAsync(jobId);

        return CancelJobWindowsAsync(jobId);
    }

    /// <summary>
    /// On Windows the name must equal a queue name ignoring case; on CUPS it is matched as the
    /// prefix of listed job ids.
    /// </summary>
    public Task CancelAllForPrinterAsync(string printerName)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return CancelAllForPrinterCupsAsync(printerName);

        return CancelAllForPrinterWindowsAsync(printerName);
    }

    private Task<System.Collections.Generic.IEnumerable<string>> ListJobsWindowsAsync()
    {
        try
        {
            // A null result means System.Printing could not be reached and moves on to P/Invoke
            // like an exception does; an empty list, by contrast, is returned as it is.
            var pile = TryListJobsUsingSystemPrinting();
            if (pile != null)
                return Task.FromResult(pile);
        }
        catch (Exception)
        {
            // fallback to P/Invoke
        }

        try
        {
            var list = ListJobsWindowsViaPInvoke();
            return Task.FromResult(list);
        }
        catch (Exception)
        {
            // When both paths fail the result is an empty list, so callers cannot tell a failure
            // from an empty spooler.
            return Task.FromResult(System.Array.Empty<string>() as System.Collections.Generic.IEnumerable<string>);
        }
    }

    private Task CancelAllJobsWindowsAsync()
    {
        // Try System.Printing first
        try
        {
            // The reflection path returns false only when the assembly or its types are missing;
            // once queues are walked it returns true even if every cancel failed, so the fallback
            // runs mainly on load problems or on an exception thrown before the walk completes.
            var ok = TryCancelAllUsingSystemPrinting();
            if (ok)
                return Task.CompletedTask;
        }
        catch (Exception)
        {
            // fallback
        }

        // Try PInvoke approach
        try
        {
            CancelAllJobsWindowsViaPInvoke();
            return Task.CompletedTask;
        }
        catch (Exception)
        {
            // Rethrows with the original stack; only exceptions from GetLocalPrinterNames can get
            // here, since the P/Invoke loop swallows per-printer errors.
            throw;
        }
    }

    private Task CancelJobWindowsAsync(string jobId)
    {
        try
        {
            // False means either no matching job was found or System.Printing was unavailable; in
            // both cases the P/Invoke path searches again.
            if (TryCancelJobUsingSystemPrinting(jobId))
                return Task.CompletedTask;
        }
        catch (Exception)
        {
            // fallback
        }

        try
        {
            CancelJobWindowsViaPInvoke(jobId);
            return Task.CompletedTask;
        }
        catch (Exception)
        {
            throw;
        }
    }

    private Task CancelAllForPrinterWindowsAsync(string printerName)
    {
        try
        {
            // True only once a queue with this name was found and its jobs walked; an unknown name
            // falls through to P/Invoke, which then fails to open the printer and returns quietly.
            if (TryCancelAllForPrinterUsingSystemPrinting(printerName))
                return Task.CompletedTask;
        }
        catch (Exception)
        {
            // fallback
        }

        try
        {
            CancelAllForPrinterWindowsViaPInvoke(printerName);
            return Task.CompletedTask;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Lists jobs from every local queue through System.Printing, reached entirely by reflection so
    /// there is no compile-time reference to that assembly. Returns null when the assembly or any
    /// of the three types cannot be found, otherwise a list that may be empty.
    /// </summary>
    private System.Collections.Generic.IEnumerable<string>? TryListJobsUsingSystemPrinting()
    {
        // Reflection-friendly attempt: use LocalPrintServer if available
        // If System.Printing assembly is not present this will fail and return null
        var printingAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.Equals("System.Printing", StringComparison.OrdinalIgnoreCase));
        if (printingAssembly == null)
        {
            try
            {
                // Loads by simple name into the default load context when no loaded assembly
                // matches; that helper already returns null on failure, so the null check below is
                // what normally ends this path.
                printingAssembly = AssemblyLoadContextDefaultLoad("System.Printing");
            }
            catch
            {
                return null;
            }
        }

        if (printingAssembly == null)
        {
            return null;
        }

        var localServerType = printingAssembly.GetType("System.Printing.LocalPrintServer");
        var queueType = printingAssembly.GetType("System.Printing.PrintQueue");
        var jobInfoType = printingAssembly.GetType("System.Printing.PrintSystemJobInfo");
        if (localServerType == null || queueType == null || jobInfoType == null)
        {
            return null;
        }

        // The server object is disposed in the finally block if it implements IDisposable, even
        // when the queue walk throws.
        var serverInstance = Activator.CreateInstance(localServerType);
        try
        {
            var getQueuesMethod = localServerType.GetMethod("GetPrintQueues", System.Type.EmptyTypes);
            // If the invoke yields null the foreach below throws, which escapes this method and
            // sends the caller to the P/Invoke fallback.
            var queues = getQueuesMethod.Invoke(serverInstance, null) as System.Collections.IEnumerable;
            var results = new System.Collections.Generic.List<string>();
            foreach (var q in queues)
            {
                try
                {
                    // Refresh is invoked before reading jobs so the queue object reflects the
                    // spooler's current state rather than what it held when created.
                    var refreshMethod = queueType.GetMethod("Refresh", System.Type.EmptyTypes);
                    refreshMethod.Invoke(q, null);

                    var getJobsMethod = queueType.GetMethod("GetPrintJobInfoCollection", System.Type.EmptyTypes);
                    var jobs = getJobsMethod.Invoke(q, null) as System.Collections.IEnumerable;
                    var nameProp = queueType.GetProperty("Name");
                    // The queue name becomes the id prefix, matching the P/Invoke listing, so
                    // entries from both Windows paths have the same shape.
                    var printerName = nameProp.GetValue(q)?.ToString() ?? "Unknown";
                    foreach (var j in jobs)
                    {
                        var idProp = jobInfoType.GetProperty("JobIdentifier");
                        var submitterProp = jobInfoType.GetProperty("Submitter");
                        var jobNameProp = jobInfoType.GetProperty("Name");
                        var statusProp = jobInfoType.GetProperty("JobStatus");
                        var id = idProp.GetValue(j)?.ToString() ?? "?";
                        var submitter = submitterProp.GetValue(j)?.ToString() ?? "";
                        var name = jobNameProp.GetValue(j)?.ToString() ?? "";
                        var status = statusProp.GetValue(j)?.ToString() ?? "";
                        // Produces, for example, Office-17 kiosk "receipt" Printing; the token
                        // before the first space is what the cancel methods accept.
                        results.Add($"{printerName}-{id} {submitter} \"{name}\" {status}");
                    }
                }
                catch
                {
                    // ignore queue-level failures
                }
            }

            return results;
        }
        finally
        {
            if (serverInstance is System.IDisposable d) d.Dispose();
        }
    }

    /// <summary>
    /// Cancels every job in every local queue through reflection. Returns false only when the
    /// assembly or its types are missing; errors on a single job or queue are swallowed and the
    /// walk goes on.
    /// </summary>
    private bool TryCancelAllUsingSystemPrinting()
    {
        var printingAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.Equals("System.Printing", StringComparison.OrdinalIgnoreCase));
        if (printingAssembly == null)
        {
            try
            {
                printingAssembly = AssemblyLoadContextDefaultLoad("System.Printing");
            }
            catch
            {
                return false;
            }
        }

        if (printingAssembly == null)
        {
            return false;
        }

        var localServerType = printingAssembly.GetType("System.Printing.LocalPrintServer");
        var queueType = printingAssembly.GetType("System.Printing.PrintQueue");
        var jobInfoType = printingAssembly.GetType("System.Printing.PrintSystemJobInfo");
        if (localServerType == null || queueType == null || jobInfoType == null)
        {
            return false;
        }

        var serverInstance = Activator.CreateInstance(localServerType);
        try
        {
            var getQueuesMethod = localServerType.GetMethod("GetPrintQueues", System.Type.EmptyTypes);
            var queues = getQueuesMethod.Invoke(serverInstance, null) as System.Collections.IEnumerable;
            foreach (var q in queues)
            {
                try
                {
                    var refreshMethod = queueType.GetMethod("Refresh", System.Type.EmptyTypes);
                    refreshMethod.Invoke(q, null);

                    var getJobsMethod = queueType.GetMethod("GetPrintJobInfoCollection", System.Type.EmptyTypes);
                    var jobs = getJobsMethod.Invoke(q, null) as System.Collections.IEnumerable;
                    foreach (var j in jobs)
                    {
                        try
                        {
                            // The Cancel lookup repeats for each job; any failure to find or
                            // invoke it is absorbed by the catch around this job alone.
                            var cancelMethod = jobInfoType.GetMethod("Cancel");
                            cancelMethod.Invoke(j, null);
                        }
                        catch
                        {
                            // ignore individual errors
                        }
                    }
                }
                catch
                {
                    // ignore queue errors
                }
            }

            // Reaching here means the queue list was obtained, however many cancels succeeded.
            return true;
        }
        finally
        {
            if (serverInstance is System.IDisposable d) d.Dispose();
        }
    }

    /// <summary>
    /// Finds and cancels the first job matching jobId across all queues. A value with a hyphen is
    /// split once at its last hyphen into printer name and number, so Office-17 gives Office and
    /// 17, and both must match; a value without a hyphen matches the job number on whichever queue
    /// has it first.
    /// </summary>
    private bool TryCancelJobUsingSystemPrinting(string jobId)
    {
        // A blank id returns false, so the P/Invoke fallback also receives it and returns at once.
        if (string.IsNullOrWhiteSpace(jobId)) return false;

        var printingAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.Equals("System.Printing", StringComparison.OrdinalIgnoreCase));
        if (printingAssembly == null)
        {
            try
            {
                printingAssembly = AssemblyLoadContextDefaultLoad("System.Printing");
            }
            catch
            {
                return false;
            }
        }

        if (printingAssembly == null)
        {
            return false;
        }

        var localServerType = printingAssembly.GetType("System.Printing.LocalPrintServer");
        var queueType = printingAssembly.GetType("System.Printing.PrintQueue");
        var jobInfoType = printingAssembly.GetType("System.Printing.PrintSystemJobInfo");
        if (localServerType == null || queueType == null || jobInfoType == null)
        {
            return false;
        }

        var serverInstance = Activator.CreateInstance(localServerType);
        try
        {
            var getQueuesMethod = localServerType.GetMethod("GetPrintQueues", System.Type.EmptyTypes);
            var queues = getQueuesMethod.Invoke(serverInstance, null) as System.Collections.IEnumerable;
            foreach (var q in queues)
            {
                try
                {
                    var refreshMethod = queueType.GetMethod("Refresh", System.Type.EmptyTypes);
                    refreshMethod.Invoke(q, null);

                    var getJobsMethod = queueType.GetMethod("GetPrintJobInfoCollection", System.Type.EmptyTypes);
                    var jobs = getJobsMethod.Invoke(q, null) as System.Collections.IEnumerable;
                    foreach (var job in jobs)
                    {
                        var idProp = jobInfoType.GetProperty("JobIdentifier");
                        var jobIdRaw = idProp.GetValue(job)?.ToString();
                        // A job whose identifier reads as null is skipped rather than compared.
                        if (jobIdRaw != null)
                        {
                            if (jobId.Contains("-"))
                            {
                                var parts = new[] { jobId[..jobId.LastIndexOf('-')], jobId[(jobId.LastIndexOf('-') + 1)..] };
                                if (parts.Length == 2)
                                {
                                    var printerName = q.GetType().GetProperty("Name")?.GetValue(q)?.ToString();
                                    if (parts[0].Equals(printerName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The number is compared as text, so 017 does not match
                                        // 17.
                                        if (parts[1] == jobIdRaw)
                                        {
                                            var cancelMethod = jobInfoType.GetMethod("Cancel");
                                            cancelMethod.Invoke(job, null);
                                            // Returning from inside the try still runs the finally
                                            // that disposes the server.
                                            return true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (jobId == jobIdRaw)
                                {
                                    var cancelMethod = jobInfoType.GetMethod("Cancel");
                                    cancelMethod.Invoke(job, null);
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // ignore queue-level issues
                }
            }
        }
        finally
        {
            if (serverInstance is System.IDisposable d) d.Dispose();
        }

        // Reached when no queue held a matching job, including when queues threw before a match.
        return false;
    }

    /// <summary>
    /// Cancels every job in the one queue whose name equals printerName ignoring case, through the
    /// same reflection steps as the other System.Printing methods.
    /// </summary>
    private bool TryCancelAllForPrinterUsingSystemPrinting(string printerName)
    {
        if (string.IsNullOrWhiteSpace(printerName)) return false;

        var printingAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.Equals("System.Printing", StringComparison.OrdinalIgnoreCase));
        if (printingAssembly == null)
        {
            try
            {
                printingAssembly = AssemblyLoadContextDefaultLoad("System.Printing");
            }
            catch
            {
                return false;
            }
        }

        if (printingAssembly == null)
        {
            return false;
        }

        var localServerType = printingAssembly.GetType("System.Printing.LocalPrintServer");
        var queueType = printingAssembly.GetType("System.Printing.PrintQueue");
        var jobInfoType = printingAssembly.GetType("System.Printing.PrintSystemJobInfo");
        if (localServerType == null || queueType == null || jobInfoType == null)
        {
            return false;
        }

        var serverInstance = Activator.CreateInstance(localServerType);
        try
        {
            var getQueuesMethod = localServerType.GetMethod("GetPrintQueues", System.Type.EmptyTypes);
            var queues = getQueuesMethod.Invoke(serverInstance, null) as System.Collections.IEnumerable;
            foreach (var q in queues)
            {
                try
                {
                    var nameProp = queueType.GetProperty("Name");
                    var nm = nameProp.GetValue(q)?.ToString();
                    // The name is read before Refresh, so non-matching queues are skipped without
                    // being refreshed.
                    if (!string.Equals(nm, printerName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var refreshMethod = queueType.GetMethod("Refresh", System.Type.EmptyTypes);
                    refreshMethod.Invoke(q, null);

                    var getJobsMethod = queueType.GetMethod("GetPrintJobInfoCollection", System.Type.EmptyTypes);
                    var jobs = getJobsMethod.Invoke(q, null) as System.Collections.IEnumerable;
                    foreach (var j in jobs)
                    {
                        try
                        {
                            var cancelMethod = jobInfoType.GetMethod("Cancel");
                            cancelMethod.Invoke(j, null);
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                    // Returns after the first matching queue; if that queue throws before this
                    // point, the catch moves on and any later queue with the same name is tried.
                    return true;
                }
                catch
                {
                    // ignore queue issues
                }
            }
        }
        finally
        {
            if (serverInstance is System.IDisposable d) d.Dispose();
        }

        // False sends the caller to P/Invoke, including when the matching queue was found but
        // threw before its jobs were walked.
        return false;
    }

    /// <summary>
    /// Lists jobs on each local printer through winspool, in the same printer-number entry format
    /// as the System.Printing listing. Printers that fail to open, report no jobs or throw are
    /// skipped.
    /// </summary>
    private System.Collections.Generic.IEnumerable<string> ListJobsWindowsViaPInvoke()
    {
        var result = new System.Collections.Generic.List<string>();
        var printerNames = GetLocalPrinterNames();
        foreach (var printerName in printerNames)
        {
            IntPtr hPrinter = IntPtr.Zero;
            try
            {
                // A failed open leaves hPrinter at zero, so the finally below does not try to
                // close it.
                if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                    continue;

                uint needed = 0, returned = 0;
                // Query size
                EnumJobs(hPrinter, 0, uint.MaxValue, 1, IntPtr.Zero, 0, out needed, out returned);
                // An empty queue reports zero bytes needed; continue still passes through the
                // finally that closes the handle.
                if (needed == 0) continue;
                // needed is a byte count, cast to int for the allocation and passed back unchanged
                // as cbBuf so EnumJobs knows the buffer size.
                var buffer = Marshal.AllocHGlobal((int)needed);
                try
                {
                    // The job count can change between the two calls; if it grew, this call fails
                    // for lack of space and the printer contributes no entries this time.
                    if (EnumJobs(hPrinter, 0, uint.MaxValue, 1, buffer, needed, out needed, out returned))
                    {
                        var ptr = buffer;
                        // Records sit back to back at the start of the buffer with their strings
                        // stored after them, so with struct size s the third record starts at
                        // buffer plus 2s.
                        var structSize = Marshal.SizeOf(typeof(JOB_INFO_1));
                        for (int i = 0; i < (int)returned; i++)
                        {
                            var info = Marshal.PtrToStructure<JOB_INFO_1>(ptr);
                            // Include printer name as prefix to help cancel by printer later
                            result.Add($"{printerName}-{info.JobId} {info.pUserName} \"{info.pDocument}\" {info.pStatus}");
                            ptr = IntPtr.Add(ptr, structSize);
                        }
                    }
                }
                finally
                {
                    // Freed after PtrToStructure has copied every string out, so the entries
                    // already added stay valid.
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch
            {
                // ignore printer-level issues
            }
            finally
            {
                if (hPrinter != IntPtr.Zero)
                    ClosePrinter(hPrinter);
            }
        }

        return result;
    }

    /// <summary>
    /// Uses the same two-call enumeration as the listing but issues a cancel for each job read;
    /// exceptions for one printer are swallowed so the others are still processed.
    /// </summary>
    private void CancelAllJobsWindowsViaPInvoke()
    {
        var printerNames = GetLocalPrinterNames();
        foreach (var printerName in printerNames)
        {
            IntPtr hPrinter = IntPtr.Zero;
            try
            {
                if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                    continue;

                uint needed = 0, returned = 0;
                EnumJobs(hPrinter, 0, uint.MaxValue, 1, IntPtr.Zero, 0, out needed, out returned);
                if (needed == 0) continue;
                var buffer = Marshal.AllocHGlobal((int)needed);
                try
                {
                    if (EnumJobs(hPrinter, 0, uint.MaxValue, 1, buffer, needed, out needed, out returned))
                    {
                        var ptr = buffer;
                        var structSize = Marshal.SizeOf(typeof(JOB_INFO_1));
                        for (int i = 0; i < (int)returned; i++)
                        {
                            // Cancelling during the walk does not disturb it, because the records
                            // are a snapshot already copied into the local buffer.
                            var info = Marshal.PtrToStructure<JOB_INFO_1>(ptr);
                            // attempt cancel
                            SetJob(hPrinter, info.JobId, 0, IntPtr.Zero, JOB_CONTROL_CANCEL);
                            ptr = IntPtr.Add(ptr, structSize);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch
            {
                // ignore printer-level issues
            }
            finally
            {
                if (hPrinter != IntPtr.Zero)
                    ClosePrinter(hPrinter);
            }
        }
    }

    /// <summary>
    /// Searches every local printer and cancels the first matching job, with the same id rules as
    /// the System.Printing version: printer and number split at the last hyphen, or a bare number
    /// matched on any printer.
    /// </summary>
    private void CancelJobWindowsViaPInvoke(string jobId)
    {
        if (string.IsNullOrWhiteSpace(jobId)) return;
        var printerNames = GetLocalPrinterNames();
        foreach (var printerName in printerNames)
        {
            IntPtr hPrinter = IntPtr.Zero;
            try
            {
                if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                    continue;

                uint needed = 0, returned = 0;
                EnumJobs(hPrinter, 0, uint.MaxValue, 1, IntPtr.Zero, 0, out needed, out returned);
                if (needed == 0) continue;
                var buffer = Marshal.AllocHGlobal((int)needed);
                try
                {
                    if (EnumJobs(hPrinter, 0, uint.MaxValue, 1, buffer, needed, out needed, out returned))
                    {
                        var ptr = buffer;
                        var structSize = Marshal.SizeOf(typeof(JOB_INFO_1));
                        // The pointer advance sits in the for header so each continue below still
                        // moves to the next record.
                        for (int i = 0; i < (int)returned; i++, ptr = IntPtr.Add(ptr, structSize))
                        {
                            var info = Marshal.PtrToStructure<JOB_INFO_1>(ptr);
                            if (jobId.Contains("-"))
                            {
                                var parts = new[] { jobId[..jobId.LastIndexOf('-')], jobId[(jobId.LastIndexOf('-') + 1)..] };
                                if (parts.Length != 2) continue;
                                if (!parts[0].Equals(printerName, StringComparison.OrdinalIgnoreCase)) continue;
                                if (parts[1] != info.JobId.ToString()) continue;
                                SetJob(hPrinter, info.JobId, 0, IntPtr.Zero, JOB_CONTROL_CANCEL);
                                // Returning still runs both finally blocks, freeing the buffer and
                                // closing the handle.
                                return;
                            }
                            else
                            {
                                if (jobId == info.JobId.ToString())
                                {
                                    SetJob(hPrinter, info.JobId, 0, IntPtr.Zero, JOB_CONTROL_CANCEL);
                                    return;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch
            {
                // ignore printer-level errors
            }
            finally
            {
                if (hPrinter != IntPtr.Zero)
                    ClosePrinter(hPrinter);
            }
        }
    }

    /// <summary>
    /// Opens only the named printer instead of walking all of them; an unknown name fails to open
    /// and the method returns without error.
    /// </summary>
    private void CancelAllForPrinterWindowsViaPInvoke(string printerName)
    {
        if (string.IsNullOrWhiteSpace(printerName)) return;
        IntPtr hPrinter = IntPtr.Zero;
        try
        {
            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                return;

            uint needed = 0, returned = 0;
            EnumJobs(hPrinter, 0, uint.MaxValue, 1, IntPtr.Zero, 0, out needed, out returned);
            if (needed == 0) return;
            var buffer = Marshal.AllocHGlobal((int)needed);
            try
            {
                if (EnumJobs(hPrinter, 0, uint.MaxValue, 1, buffer, needed, out needed, out returned))
                {
                    var ptr = buffer;
                    var structSize = Marshal.SizeOf(typeof(JOB_INFO_1));
                    for (int i = 0; i < (int)returned; i++)
                    {
                        var info = Marshal.PtrToStructure<JOB_INFO_1>(ptr);
                        SetJob(hPrinter, info.JobId, 0, IntPtr.Zero, JOB_CONTROL_CANCEL);
                        ptr = IntPtr.Add(ptr, structSize);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        catch
        {
            // ignore printer issues
        }
        finally
        {
            if (hPrinter != IntPtr.Zero)
                ClosePrinter(hPrinter);
        }
    }

    /// <summary>
    /// Returns the names of local printers read from level-4 records, or an empty list when the
    /// size query reports zero bytes or the second call fails. It has no catch, so an exception
    /// here reaches the calling P/Invoke method.
    /// </summary>
    private System.Collections.Generic.IEnumerable<string> GetLocalPrinterNames()
    {
        var list = new System.Collections.Generic.List<string>();
        uint needed = 0, returned = 0;
        // level 4 is enough to get names
        EnumPrinters(PRINTER_ENUM_LOCAL, null, 4, IntPtr.Zero, 0, out needed, out returned);
        // Zero bytes needed means no local printers or a failed query, and returns the empty list
        // without allocating.
        if (needed == 0) return list;
        var buffer = Marshal.AllocHGlobal((int)needed);
        try
        {
            if (EnumPrinters(PRINTER_ENUM_LOCAL, null, 4, buffer, needed, out needed, out returned))
            {
                // The structure is PRINTER_INFO_4 but we only need first string which is the printer name
                // We'll parse by reading the PRINTER_INFO_4 struct
                var structSize = Marshal.SizeOf(typeof(PRINTER_INFO_4));
                int offset = 0;
                for (int i = 0; i < (int)returned; i++)
                {
                    // offset grows by the struct size each pass, so record i is read at i times
                    // that size from the buffer start.
                    var ptr = IntPtr.Add(buffer, offset);
                    var info = Marshal.PtrToStructure<PRINTER_INFO_4>(ptr);
                    list.Add(info.pPrinterName);
                    offset += structSize;
                }
            }
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }

        return list;
    }

    /// <summary>
    /// Calls AssemblyLoadContext.Default.LoadFromAssemblyName through reflection; any failure, or a
    /// type that cannot be resolved, yields null rather than an exception.
    /// </summary>
    private static System.Reflection.Assembly? AssemblyLoadContextDefaultLoad(string name)
    {
        try
        {
            var asmName = new System.Reflection.AssemblyName(name);
            // Use reflection to access System.Runtime.Loader.AssemblyLoadContext.Default.LoadFromAssemblyName
            var ctxType = Type.GetType("System.Runtime.Loader.AssemblyLoadContext, System.Runtime.Loader");
            // Type.GetType returns null instead of throwing when the assembly-qualified name does
            // not resolve, which leads to the null result below.
            if (ctxType != null)
            {
                var defaultProp = ctxType.GetProperty("Default", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                var defaultCtx = defaultProp.GetValue(null);
                var loadMethod = ctxType.GetMethod("LoadFromAssemblyName", new[] { typeof(System.Reflection.AssemblyName) });
                return loadMethod.Invoke(defaultCtx, new object[] { asmName }) as System.Reflection.Assembly;
            }
        }
        catch
        {
            // swallow
        }

        return null;
    }

    /// <summary>
    /// Runs lpstat -o and keeps the first whitespace-delimited token of each line, which in CUPS
    /// output is the job id such as Office-17; the rest of the line is dropped.
    /// </summary>
    private async Task<System.Collections.Generic.IEnumerable<string>> ListJobsCupsAsync()
    {
        try
        {
            var output = await RunProcessAsync("lpstat", "-o", ExternalCommandTimeoutMs);
            // Stderr text, such as lpstat's error when the scheduler cannot be reached, follows the
            // ERR: marker and holds no jobs, so only the text before the marker is read.
            var err = output.IndexOf("\nERR:", StringComparison.Ordinal);
            if (err >= 0) output = output.Substring(0, err);
            if (string.IsNullOrWhiteSpace(output)) return System.Array.Empty<string>();
            // Splitting on both CR and LF with empty entries removed handles either line ending.
            var lines = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var results = new System.Collections.Generic.List<string>();
            foreach (var l in lines)
            {
                // A line with a single token does not match, since rest needs text after
                // whitespace; such a line is kept whole after trimming.
                var m = Regex.Match(l, "^(?<job>\\S+)\\s+(?<rest>.+)$");
                if (m.Success)
                {
                    results.Add(m.Groups["job"].Value.Trim());
                }
                else
                {
                    results.Add(l.Trim());
                }
            }
            return results;
        }
        catch (Win32Exception)
        {
            // A missing lpstat surfaces from Process.Start as Win32Exception; this and every other
            // failure, including a timeout, give an empty list, so callers cannot tell failure
            // from no jobs.
            return System.Array.Empty<string>();
        }
        catch (Exception)
        {
            return System.Array.Empty<string>();
        }
    }

    /// <summary>
    /// Lists jobs first, then runs one cancel per id in sequence, each with its own timeout; a
    /// failed or timed-out cancel is skipped and the loop continues.
    /// </summary>
    private async Task CancelAllJobsCupsAsync()
    {
        var jobs = await ListJobsCupsAsync();
        foreach (var j in jobs)
        {
            try
            {
                // RunProcessAsync completes with text even when cancel prints an error, so only
                // start failures and timeouts reach this catch.
                await RunProcessAsync("cancel", j, ExternalCommandTimeoutMs);
            }
            catch (Exception)
            {
                // ignore individual errors
            }
        }
    }

    /// <summary>
    /// Passes the id straight to cancel; unlike the loops, a timeout or start failure is not caught
    /// here and faults the returned task.
    /// </summary>
    private Task CancelJobCupsAsync(string jobId)
    {
        if (string.IsNullOrWhiteSpace(jobId)) return Task.CompletedTask;
        return RunProcessAsync("cancel", jobId, ExternalCommandTimeoutMs);
    }

    private async Task CancelAllForPrinterCupsAsync(string printerName)
    {
        if (string.IsNullOrWhiteSpace(printerName)) return;
        var jobs = await ListJobsCupsAsync();
        foreach (var j in jobs)
        {
            // Matches ids by the name plus a hyphen, ignoring case: for Office, office-17 matches
            // while Office2-3 does not.
            if (j.StartsWith(printerName + "-", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    await RunProcessAsync("cancel", j, ExternalCommandTimeoutMs);
                }
                catch (Exception)
                {
                    // ignore individual errors
                }
            }
        }
    }

    /// <summary>
    /// Starts a process and returns a task that completes with its output when it exits, or faults
    /// on a start failure or on timeout.
    /// </summary>
    private static Task<string> RunProcessAsync(string fileName, string args, int timeoutMs)
    {
        // Continuations run asynchronously so awaiting code does not resume on the thread that
        // raises Exited or the timer callback.
        var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var psi = new ProcessStartInfo(fileName)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // The whole args string is added as one argument, so it reaches the program as a single
        // entry with no shell splitting or quoting.
        psi.ArgumentList.Add(args);

        // EnableRaisingEvents must be set before Start for the Exited handler below to fire.
        var p = new Process { StartInfo = psi, EnableRaisingEvents = true };
        var output = new System.IO.StringWriter();
        var error = new System.IO.StringWriter();

        p.OutputDataReceived += (s, e) => { if (e.Data != null) output.WriteLine(e.Data); };
        p.ErrorDataReceived += (s, e) => { if (e.Data != null) error.WriteLine(e.Data); };
        // Both completion paths use TrySet, so whichever of exit and timeout sets the task first
        // decides the result and the other is ignored.
        p.Exited += (s, e) =>
        {
            try
            {
                // Exited may come before the last lines are read: WaitForExit waits for both
                // streams' end. The async readers are stopped before the text is collected; any
                // exception from stopping them is ignored.
                p.WaitForExit();
                p.CancelOutputRead();
                p.CancelErrorRead();
            }
            catch { }

            var o = output.ToString();
            var er = error.ToString();
            p.Dispose();
            // Stderr text is appended after a marker: stdout x and stderr no job give x, a
            // newline, an empty line, then ERR:no job, each with its trailing newline.
            if (!string.IsNullOrEmpty(er))
                tcs.TrySetResult(o + "\nERR:" + er);
            else
                tcs.TrySetResult(o);
        };

        try
        {
            // Start returning false completes the task with an empty string instead of an
            // exception.
            if (!p.Start())
            {
                tcs.TrySetResult(string.Empty);
                return tcs.Task;
            }

            // The async line reads may begin only after Start, since the process streams exist
            // only from then on.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // The timer starts after the process has started, so the limit covers run time only.
            var cts = new CancellationTokenSource(timeoutMs);
            cts.Token.Register(() =>
            {
                try
                {
                    if (!p.HasExited)
                    {
                        // Kill(true) ends the process and its child processes; errors such as the
                        // process already having exited are ignored.
                        p.Kill(true);
                    }
                }
                catch { }
                tcs.TrySetException(new TimeoutException($"Process {fileName} {args} timed out"));
            });
        }
        catch (Exception ex)
        {
            // Exceptions from Start, such as a missing program, fault the returned task instead of
            // throwing from this method.
            tcs.TrySetException(ex);
        }

        return tcs.Task;
    }
}
