/*
 * Lists the autostart files the app manages, each pairing a target file name with the reference
 * copy shipped under Scripts/Linux/Autostart next to the app.
 */
namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

/// <summary>
///     Еталонний файл автозапуску Linux.
/// </summary>
public class AutostartEntry
{
    /// <summary>Ім'я файлу автозапуску.</summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>Шлях еталонного файлу у Linux-пакеті.</summary>
    public string ContentFile { get; set; } = string.Empty;
}

/// <summary>
///     Перелік керованих еталонних файлів автозапуску з папки збірки (Scripts/Linux/Autostart).
/// </summary>
public static class LinuxAutostart
{
    /// <summary>
    /// A new sequence is built on every read, and ContentFile is resolved against
    /// AppContext.BaseDirectory, so it points into the app's folder rather than the working
    /// directory.
    /// </summary>
    public static IEnumerable<AutostartEntry> AllEntries =>
    [
        new() {FileName = "monitor.desktop", ContentFile = Path.Combine(AppContext.BaseDirectory, "Scripts", "Linux", "Autostart", "monitor.desktop")}
    ];
}
