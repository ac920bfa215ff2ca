/*
 * Rewrites a shell profile so that lines which launch startx directly run it through exec instead,
 * keeping each line's indentation and arguments.
 */
using System.Text.RegularExpressions;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

/// <summary>
///     Правка профілю сесії: рядки з голим startx замінюються на exec startx.
/// </summary>
public static class StartxProfileRewriter
{
    public const string StartxLaunchCommand = "exec startx";
    /// <summary>
    /// Matches a line made only of optional spaces or tabs, then startx, then optionally whitespace
    /// and anything after it. Lines such as startxfce4, lines with text before startx, and lines
    /// already starting with exec or # do not match.
    /// </summary>
    private static readonly Regex StartxLine = new(@"^(?<indent>[ \t]*)startx(?<args>[ \t].*)?$", RegexOptions.Compiled);

    /// <summary>
    ///     Повертає виправлений вміст (з переводами рядків \n) або null, якщо голих startx нема. Відступ і аргументи
    ///     рядка зберігаються; рядки з коментарем не чіпаються.
    /// </summary>
    public static string? Rewrite(string content)
    {
        // Windows line endings are normalized first, so any rewritten result uses only \n.
        var lines     = content.Replace("\r\n", "\n").Split('\n');
        var rewritten = false;
        for (var i = 0; i < lines.Length; i++)
        {
            var match = StartxLine.Match(lines[i]);
            if (!match.Success) continue;
            // Example: "  startx -- :1" becomes "  exec startx -- :1".
            lines[i]  = match.Groups["indent"].Value + StartxLaunchCommand + match.Groups["args"].Value;
            rewritten = true;
        }

        // null tells the caller there is nothing to write back.
        return rewritten ? string.Join("\n", lines) : null;
    }
}
