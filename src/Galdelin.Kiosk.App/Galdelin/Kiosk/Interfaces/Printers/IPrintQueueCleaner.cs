/*
 * Lists and cancels print jobs singly, per printer, or all at once; ExternalCommandTimeoutMs is a
 * settable millisecond limit.
 */
namespace Galdelin.Kiosk.Interfaces.Printers;

public interface IPrintQueueCleaner
{
    int ExternalCommandTimeoutMs { get; set; }
    Task CancelAllForPrinterAsync(string printerName);
    Task CancelAllJobsAsync();
    Task CancelJobAsync(string jobId);
    Task<IEnumerable<string>> ListJobsAsync();
}
