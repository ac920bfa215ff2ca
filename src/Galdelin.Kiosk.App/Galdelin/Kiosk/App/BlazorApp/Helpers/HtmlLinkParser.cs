/*
 * Turns an HTML string into a tree of fragments in which web addresses, e-mail addresses and phone
 * numbers found in text become link fragments. Parse hands each top-level node to Walk, which
 * recurses through elements and sends every text node to ParseText. ParseText merges the matches
 * of the three patterns in text order and emits plain text between them. It cleans the paired
 * no-break space sequences listed in SpecialReplacements, and a sequence sitting just before a
 * link is carried along with that link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public static class HtmlLinkParser
{
    /// <summary>
    /// A URL runs from the scheme up to the first whitespace, quote, apostrophe, closing bracket,
    /// angle bracket or comma. A trailing dot or similar stays in the match and is split off later
    /// by TrimTrailingPunctuation.
    /// </summary>
    private static readonly Regex UrlRegex = new(@"(http|https)://[^\s""')>\],]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex EmailRegex = new(@"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // PhoneRegex is applied to text nodes only. The (?<!\d) / (?!\d) lookarounds
    // keep it from matching inside longer runs of digits.
    private static readonly Regex PhoneRegex = new(@"(?<!\d)(?:(?:\+?(?:380|38)|0)[\s\-]*(?:\(\d{2,3}\)|\d{2,3})|\(\d{2,3}\))[\s\-]*(?:\d{3}[\s\-]*\d{3}|\d{3}[\s\-]*\d{2}[\s\-]*\d{2})(?!\d)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Keys cover both the entity form, as it can appear in raw text-node content, and the decoded
    /// character form. A lone no-break space with nothing after it is left unchanged.
    /// </summary>
    private static readonly Dictionary<string, string> SpecialReplacements = new()
    {
        { "&#160;\u202F", " " }, // NBSP + narrow NBSP → regular space
        { "\u00A0\u202F", " " } // NBSP + narrow NBSP → regular space
    };

    public static List<Fragment> Parse(string html)
    {
        var doc = new HtmlAgilityPack.HtmlDocument();
        doc.LoadHtml(html);

        var result = new List<Fragment>();
        foreach (var child in doc.DocumentNode.ChildNodes)
            result.Add(Walk(child));

        return result;
    }

    static Fragment Walk(HtmlAgilityPack.HtmlNode node)
    {
        // Only text nodes are scanned for links, so attribute values and comments keep their
        // content as is.
        if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Text)
            return ParseText(node.InnerText);

        if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Comment)
            return new TextFragment($"<!--{node.InnerHtml}-->");

        if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Element)
        {
            var attributes = node.Attributes.ToDictionary(a => a.Name, a => a.Value);

            var children = node.ChildNodes
                .Select(Walk)
                .ToList();

            return new ElementFragment(node.Name, attributes, children);
        }

        // Any other node kind is kept verbatim as its outer HTML.
        return new TextFragment(node.OuterHtml);
    }

    static string CleanSpecialSymbols(string input)
    {
        foreach (var r in SpecialReplacements)
            input = input.Replace(r.Key, r.Value);

        return input;
    }

    // Returns the input without trailing punctuation; writes those chars to trailing.
    static string TrimTrailingPunctuation(string input, out string trailing)
    {
        int end = input.Length;
        // Strips a whole run of these characters from the end, e.g. "x.org;." returns "x.org" with
        // trailing ";.".
        while (end > 0 && ".,;:)]>'\"".Contains(input[end - 1]))
            end--;
        trailing = input.Substring(end);
        return input.Substring(0, end);
    }

    // Searches backwards from matchIndex for any special-symbol sequence.
    // Returns the index of the nearest one, or -1 if none found.
    static int FindPrefixIndex(string text, int matchIndex)
    {
        // LastIndexOf with a start index searches backward from matchIndex, so each key yields its
        // last occurrence starting at or before the match. The largest such index is the sequence
        // closest to the match.
        var indices = SpecialReplacements.Keys
            .Select(k => text.LastIndexOf(k, matchIndex, StringComparison.Ordinal))
            .Where(i => i >= 0);

        return indices.Any() ? indices.Max() : -1;
    }

    static Fragment ParseText(string text)
    {
        // OrderBy is stable, so when matches start at the same index the URL comes first, then the
        // e-mail, then the phone; later overlapping matches are skipped in the loop.
        var matches = UrlRegex.Matches(text).Cast<Match>()
            .Concat(EmailRegex.Matches(text).Cast<Match>())
            .Concat(PhoneRegex.Matches(text).Cast<Match>())
            .OrderBy(m => m.Index)
            .ToList();

        // With no matches the text stays a single cleaned text fragment rather than the synthetic
        // #text element.
        if (!matches.Any())
            return new TextFragment(CleanSpecialSymbols(text));

        var children = new List<Fragment>();
        int lastIndex = 0;

        foreach (var match in matches)
        {
            // Skip matches overlapping one already handled
            if (match.Index < lastIndex)
                continue;

            string pendingOperator = "";
            if (match.Index > lastIndex)
            {
                // A special sequence lying after the previous match and ending right where this one
                // starts is treated as this link's prefix. One at or before lastIndex is not a prefix and is simply
                // cleaned as part of the plain text.
                int prefixStart = FindPrefixIndex(text, match.Index);

                if (prefixStart >= 0 && prefixStart > lastIndex
                    && SpecialReplacements.ContainsKey(text[prefixStart..match.Index]))
                {
                    // Plain text before the prefix
                    string plain = CleanSpecialSymbols(text[lastIndex..prefixStart]);
                    // Guarantees a space between the plain text and the prefix. For example,
                    // "Call" followed by NBSP, narrow NBSP and "050 123 45 67" gives plain "Call
                    // ", pending operator " " after cleaning, and a link starting at "050".
                    if (!string.IsNullOrEmpty(plain) && !plain.EndsWith(" "))
                        plain += " ";
                    children.Add(new TextFragment(plain));

                    pendingOperator = CleanSpecialSymbols(text[prefixStart..match.Index]);
                    lastIndex = prefixStart;
                }
                else
                {
                    string plain = CleanSpecialSymbols(text[lastIndex..match.Index]);
                    children.Add(new TextFragment(plain));
                }
            }

            // Determine tag: url > email > phone (default text)
            string tag = UrlRegex.IsMatch(match.Value) ? "url"
                : EmailRegex.IsMatch(match.Value) ? "email"
                : PhoneRegex.IsMatch(match.Value) ? "phone"
                : "text";

            // Trailing punctuation becomes a separate text fragment after the link, so it stays
            // visible but is not part of the link value.
            string clean = TrimTrailingPunctuation(match.Value, out string trailing);
            children.Add(new LinkFragment(clean, tag, pendingOperator));

            if (!string.IsNullOrEmpty(trailing))
                children.Add(new TextFragment(trailing));

            // Uses the untrimmed match length so the trailing characters already emitted are not
            // repeated in the next plain text.
            lastIndex = match.Index + match.Length;
        }

        if (lastIndex < text.Length)
        {
            string tail = CleanSpecialSymbols(text[lastIndex..]);
            children.Add(new TextFragment(tail));
        }

        // Wrap in synthetic #text element
        return new ElementFragment("#text", new Dictionary<string, string>(), children);
    }
}
