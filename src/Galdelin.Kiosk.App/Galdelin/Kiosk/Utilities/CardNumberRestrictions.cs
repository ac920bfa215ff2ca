/*
 * Decides whether a card number passes up to three checks: a fixed leading prefix, a full regular
 * expression and a list of allowed BIN prefixes. GetCheckMode picks how strict the check is from
 * whether the BIN is known. Each check either rejects the card or lets it fall through to
 * acceptance.
 */
using System.Text.RegularExpressions;

namespace Galdelin.Kiosk.Utilities;

public static class CardNumberRestrictions
{
    private const int MinBinLength = 8;

    public static bool IsAllowed(
        string? cardNumber,
        string? patternBin,
        string? completeMask,
        IEnumerable<string>? cardBins,
        CardRestrictionsCheckMode mode)
    {
        // An empty or null card number is always accepted, whatever the other inputs are.
        if (string.IsNullOrEmpty(cardNumber) || mode == CardRestrictionsCheckMode.SkipAll)
            return true;

        // A card shorter than the prefix must itself be a leading part of the prefix. For prefix "4111",
        // the partial card "41" passes.
        if (!string.IsNullOrEmpty(patternBin))
        {
            if (cardNumber.Length >= patternBin.Length
                    ? cardNumber[..patternBin.Length] != patternBin
                    : !patternBin.StartsWith(cardNumber, StringComparison.Ordinal))
                return false;
        }

        // Regex.IsMatch finds a match anywhere in the string unless completeMask anchors itself
        // with ^ and $.
        if (!string.IsNullOrEmpty(completeMask) && !Regex.IsMatch(cardNumber, completeMask))
            return false;

        // BINs are checked only in Full mode and only once 8 or more digits are present, so
        // shorter partial entries are not rejected here.
        if (mode == CardRestrictionsCheckMode.Full && cardBins is not null && cardNumber.Length >= MinBinLength)
        {
            if (!MatchesAnyBin(cardNumber, cardBins))
                return false;
        }

        return true;
    }

    private static bool MatchesAnyBin(string cardNumber, IEnumerable<string> cardBins)
    {
        // Blank entries are dropped and the rest are trimmed. A list of only blanks counts as no
        // restriction.
        var bins = cardBins.Where(b => !string.IsNullOrWhiteSpace(b)).Select(b => b.Trim()).ToList();
        if (bins.Count == 0)
            return true;

        // The card matches if it starts with a BIN, or if it is shorter than the BIN and forms its
        // prefix. For example, "12345678" matches BIN "1234567890".
        return bins.Any(bin =>
            cardNumber.StartsWith(bin, StringComparison.Ordinal) ||
            (cardNumber.Length < bin.Length && bin.StartsWith(cardNumber, StringComparison.Ordinal)));
    }

    public static CardRestrictionsCheckMode GetCheckMode(bool binUnknown, bool skipAllWhenBinUnknown)
    {
        if (!binUnknown)
            return CardRestrictionsCheckMode.Full;
        return skipAllWhenBinUnknown
            ? CardRestrictionsCheckMode.SkipAll
            : CardRestrictionsCheckMode.SkipCardBins;
    }
}
