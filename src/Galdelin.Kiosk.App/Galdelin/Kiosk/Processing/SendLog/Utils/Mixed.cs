/*
 * Offers two overloads for copying a named system journal to a path; the shorter one passes a
 * DateTimeRange spanning MinValue to MaxValue.
 */
namespace Galdelin.Kiosk.Processing.SendLog.Utils;
/// <summary>
/// Provides methods for collect other ways logs
/// </summary>
public static class Mixed
{
    public static void CopySystemJournals(string journalName, string path)
    {
        CopySystemJournals(journalName, path, new DateTimeRange());
    }
    public static void CopySystemJournals(string journalName, string path, DateTimeRange range)
    {
    }
}
