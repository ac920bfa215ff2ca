/*
 * Builds the text of the sysctl and journald drop-in files that shorten how long written data can
 * stay unflushed in memory, and merges such text into an existing INI-style file. The two content
 * builders read their intervals from StartupScriptsSettings and return newline-terminated text.
 * MergeKeys lets that text be applied to a file that already holds other settings: it replaces
 * matching keys in place instead of overwriting the file. Nothing here reads or writes the disk;
 * the paths and the restore command are constants for callers to use.
 */
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

/// <summary>
///     Файли конфігурації, які страхують прицільний disk-writeback на Linux: зменшують вікно втрати даних при
///     force-power-off/blackout.
/// </summary>
public static class DiskWritebackConfig
{
    /// <summary>
    ///     Drop-in sysctl: частий скид брудних сторінок ядра (загальна страховка для БД/логів).
    /// </summary>
    public const string SysctlPath = "/etc/sysctl.d/90-kiosk-writeback.conf";

    /// <summary>Drop-in journald: часті fsync журналу (за замовчуванням SyncIntervalSec=5m — величезне вікно втрати).</summary>
    public const string JournaldPath = "/etc/systemd/journald.conf.d/90-kiosk.conf";

    /// <summary>
    ///     Команда відновлення ядерних дефолтів при відкаті конфігурації. Відкат у /etc/sysctl.d/ лише знімає НАШ файл з
    ///     applied state, але значення вже в пам'яті ядра — без явного скидання "відкат" нічим не відрізняється від скасування.
    /// </summary>
    public const string RestoreKernelDefaultsCommand =
        "sysctl -w vm.dirty_expire_centisecs=3000 vm.dirty_writeback_centisecs=500";

    /// <summary>
    ///     Drop-in sysctl: інтервал скиду та віку брудних сторінок = <see cref="StartupScriptsSettings.KernelWritebackIntervalSeconds" />.
    /// </summary>
    public static string GetSysctlContent(StartupScriptsSettings settings)
    {
        // Sysctl takes centiseconds, so seconds are multiplied by 100: a setting of 5 gives 500
        // for both the expiry age and the flush interval.
        var centiseconds = settings.KernelWritebackIntervalSeconds * 100;
        return $"vm.dirty_expire_centisecs = {centiseconds}\nvm.dirty_writeback_centisecs = {centiseconds}\n";
    }

    /// <summary>
    ///     Drop-in journald: персистентність у флеш із регулярним SyncIntervalSec plus rate-limit на флуд-сервісах.
    /// </summary>
    public static string GetJournaldContent(StartupScriptsSettings settings) =>
        "[Journal]\nStorage=persistent\n" +
        $"SyncIntervalSec={settings.JournaldSyncIntervalSeconds}s\n" +
        $"RateLimitIntervalSec={settings.JournaldRateLimitIntervalSeconds}s\n" +
        $"RateLimitBurst={settings.JournaldRateLimitBurst}\n";

    /// <summary>
    ///     Злиття ключів desired в INI-вміст existing: ключі секції desired, що вже є у файлі, отримують рядок з desired
    ///     (повторні входження того ж ключа видаляються); решта рядків, коментарі та інші секції лишаються як є.
    ///     Відсутні ключі додаються в кінець секції; якщо секції немає — вона дописується в кінець файлу.
    /// </summary>
    public static string MergeKeys(string existing, string desired)
    {
        // Holds the last section header found in desired. Every key in desired is matched against
        // that one section, so a desired text with several headers is treated as if all its keys
        // belong to the last one.
        var section     = string.Empty;
        // Each entry pairs the trimmed key with the whole trimmed desired line, and that line is
        // written into the result verbatim.
        var keys        = new List<(string k, string line)>();
        foreach (var l in desired.Split('\n'))
        {
            var t = l.Trim();
            // Blank lines and lines starting with # or ; are comments in this INI form and carry
            // no key.
            if (t.Length == 0 || t[0] is '#' or ';') continue;
            if (t[0] == '[' && t[^1] == ']')
            {
                section = t;
                continue;
            }

            var i = t.IndexOf('=');
            // A line that starts with = (i is 0) or has no = at all (i is -1) is skipped, so only
            // lines with a non-empty key are merged.
            if (i > 0) keys.Add((t[..i].Trim(), t));
        }

        // The trailing newline is dropped before splitting so the file does not gain an empty last
        // element; the return adds exactly one back.
        var lines             = existing.TrimEnd('\n').Split('\n').ToList();
        // Keys already written into the target section; a later line with the same key in that
        // section is deleted instead of replaced.
        var written           = new HashSet<string>(StringComparer.Ordinal);
        var currentSection    = string.Empty;
        // -1 means desired has no section, so its keys apply to the lines before the first header,
        // and missing ones go to index 0 if no such line exists; -2 means the section has not been
        // seen yet, which later causes a new section to be appended.
        var lastLineOfSection = section.Length == 0 ? -1 : -2;

        for (var i = 0; i < lines.Count; i++)
        {
            var t = lines[i].Trim();
            if (t.Length > 1 && t[0] == '[' && t[^1] == ']')
            {
                currentSection = t;
                // The header itself counts as a line of the section, so missing keys can land
                // right after it when the section has no other lines.
                if (currentSection == section) lastLineOfSection = i;
                continue;
            }

            if (currentSection != section) continue;

            // Every line of the target section, blanks and comments included, moves this marker.
            // Example: existing "[Journal]\nStorage=volatile\n\n[Other]\nA=1" merged with
            // "[Journal]\nStorage=persistent\nSyncIntervalSec=5s" gives Storage=persistent in
            // place, and SyncIntervalSec=5s is inserted after the blank line, just before [Other].
            lastLineOfSection = i;
            if (t.Length == 0 || t[0] is '#' or ';') continue;
            var eq = t.IndexOf('=');
            if (eq <= 0) continue;
            var     key     = t[..eq].Trim();
            var     keyIdx  = keys.FindIndex(k => k.k == key);
            if (keyIdx < 0) continue;
            // i is stepped back after RemoveAt so the line that slides into this index is still
            // checked.
            if (!written.Add(key))
            {
                lines.RemoveAt(i--);
                lastLineOfSection = i;
            }
            else lines[i] = keys[keyIdx].line;
        }

        // Missing keys keep the order they had in desired.
        var missing = keys.Where(k => !written.Contains(k.k)).Select(k => k.line).ToList();
        if (missing.Count > 0)
        {
            // The section never appeared in existing, so its header and all missing keys are
            // appended to the end of the file.
            if (lastLineOfSection == -2)
            {
                lines.Add(section);
                lines.AddRange(missing);
            }
            else lines.InsertRange(lastLineOfSection + 1, missing);
        }

        return string.Join("\n", lines) + "\n";
    }
}
