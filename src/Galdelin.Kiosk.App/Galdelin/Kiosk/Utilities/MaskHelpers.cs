/*
 * Chooses the masking character from a display pattern. A dominant punctuation character is taken
 * as is. Otherwise the first of '*', '•' and the default that appears anywhere in the pattern is
 * used, and if none appears the default is returned.
 */
namespace Galdelin.Kiosk.Utilities;

public static class MaskHelpers
{
    public const char DefaultPatternChar = '*';

    public static char GetPatternChar(string? displayPattern, char defaultMaskChar = '•')
    {
        if (string.IsNullOrEmpty(displayPattern))
        {
            return defaultMaskChar;
        }

        char[] variants = [DefaultPatternChar, '•', defaultMaskChar];
        // Characters are sorted by frequency. Ties keep their first-seen order, because
        // OrderByDescending is stable.
        var groups = displayPattern.GroupBy(x => x).OrderByDescending(x => x.Count());
        char patternChar = groups.First().Key;
        // For "####-####-####-1234", '#' occurs 12 times and is punctuation, so '#' is returned.
        if (char.IsPunctuation(patternChar))
        {
            return patternChar;
        }

        // For "XXXXXXXX1234" the top character 'X' is not punctuation, and none of the variants
        // appears, so the default is used.
        char patternCharCandidate = variants.FirstOrDefault(x => groups.Any(g => g.Key == x));
        if (patternCharCandidate == default)
        {
            patternCharCandidate = defaultMaskChar;
        }
        return patternCharCandidate;
    }
}
