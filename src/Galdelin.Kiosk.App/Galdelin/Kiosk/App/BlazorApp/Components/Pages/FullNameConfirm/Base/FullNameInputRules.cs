/*
 * Builds the regular expressions that check a full name typed into one field, and splits and joins
 * that text as surname, first name and patronymic separated by single spaces. Each part comes from
 * a configured mask, with its anchors stripped by Part, or from a default pattern. The process
 * mask accepts text that is still being typed, and the complete mask accepts a finished name.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.Base;

public static class FullNameInputRules
{
    /// <summary>
    /// Serves both as the upper bound in the default word patterns and as the DigitCount of each
    /// grouped input field.
    /// </summary>
    public const int MaxPartLength = 47;
    public const char Separator = ' ';
    /// <summary>
    /// With MaxPartLength 47 this gives [^ ]{0,47}: up to 47 non-space characters, including none.
    /// </summary>
    private static string DefaultWordProcess => $"[^{Separator}]{{0,{MaxPartLength}}}";
    /// <summary>
    /// Example: minSymbols 2 gives [^ ]{2,47}.
    /// </summary>
    private static string DefaultWordComplete(int minSymbols) => $"[^{Separator}]{{{minSymbols},{MaxPartLength}}}";
    private const string DefaultPatronymicProcess = "(?:[^ ]+ )*[^ ]*";
    private const string DefaultPatronymicComplete = "[^ ]+(?: [^ ]+)*";

    public static string BuildProcessMask(
        string lastNameProcessMask,
        string lastNameCompleteMask,
        string firstNameProcessMask,
        string firstNameCompleteMask,
        string middleNameProcessMask,
        int lastNameMinSymbols = 2,
        int firstNameMinSymbols = 2)
    {
        var lastProcess = Part(lastNameProcessMask, DefaultWordProcess);
        var lastComplete = Part(lastNameCompleteMask, DefaultWordComplete(lastNameMinSymbols));
        var firstProcess = Part(firstNameProcessMask, DefaultWordProcess);
        var firstComplete = Part(firstNameCompleteMask, DefaultWordComplete(firstNameMinSymbols));
        var middleProcess = Part(middleNameProcessMask, DefaultPatronymicProcess);

        // The lookaheads forbid a leading space and any double space; the alternation then accepts
        // a partial surname, or a complete surname, a space and a partial first name, or both of
        // those complete, a space and a partial patronymic. With the defaults "Iv" and "Ivanenko
        // P" pass, but "I P" fails because a first name may only follow a surname of at least two
        // characters.
        return $"^(?! )(?!.*  )(?:{lastProcess}?|{lastComplete} (?:{firstProcess}?|{firstComplete} {middleProcess}?))$";
    }

    public static string BuildCompleteMask(
        string lastNameCompleteMask,
        string firstNameCompleteMask,
        string middleNameCompleteMask,
        int lastNameMinSymbols = 2,
        int firstNameMinSymbols = 2)
    {
        var lastComplete = Part(lastNameCompleteMask, DefaultWordComplete(lastNameMinSymbols));
        var firstComplete = Part(firstNameCompleteMask, DefaultWordComplete(firstNameMinSymbols));
        var middleComplete = Part(middleNameCompleteMask, DefaultPatronymicComplete);
        // The patronymic group is optional and one trailing space is allowed, so "Ivanenko Petro"
        // and "Ivanenko Petro " both complete, while "Ivanenko P" does not under the default
        // minimum of two.
        return $"^{lastComplete} {firstComplete}(?: {middleComplete})? ?$";
    }

    public static string[] Split(string fullName)
    {
        // The limit of 3 keeps everything after the second separator in the last part, so "A B C
        // D" gives A, B and "C D".
        var parts = (fullName ?? string.Empty).Trim().Split(Separator, 3, StringSplitOptions.RemoveEmptyEntries);
        var result = new[] { string.Empty, string.Empty, string.Empty };
        for (var i = 0; i < parts.Length; i++)
        {
            // Shorter input leaves the remaining slots empty, so the result always has indexes 0
            // to 2; the extra Trim clears spaces left at the edges of the last part.
            result[i] = parts[i].Trim();
        }

        return result;
    }

    public static string Join(string lastName, string firstName, string middleName)
    {
        var full = string.Empty;
        foreach (var part in new[] { lastName, firstName, middleName })
        {
            // Stops at the first empty or null part, so Join("Ivanenko", "", "Petrovych") returns
            // just "Ivanenko".
            if (string.IsNullOrEmpty(part)) break;
            full = full.Length == 0 ? part.Trim() : $"{full} {part.Trim()}";
        }

        return full;
    }

    // Strip the anchors from a mask and wrap it in a non-capturing group
    // so it can be embedded in the composed full-name regexes.
    private static string Part(string mask, string defaultPattern)
    {
        var m = string.IsNullOrEmpty(mask) ? defaultPattern : mask.Trim();
        if (m.StartsWith('^')) m = m[1..];
        // A trailing \$ is an escaped literal dollar and is kept. Example: "^[a-z]+$" becomes
        // "(?:[a-z]+)", and a null or empty mask uses the default pattern instead.
        if (m.EndsWith('$') && !m.EndsWith("\\$")) m = m[..^1];
        return "(?:" + m + ")";
    }
}
