/*
 * Turns a XAML flow document into HTML: sections become div, paragraphs p, runs and spans span,
 * Bold/Italic/Underline b/i/u, LineBreak br, Hyperlink a (its NavigateUri), List/ListItem ul/li and
 * tables table/tbody/tr/td. FontWeight, FontStyle, FontSize, Foreground and TextAlignment become
 * inline styles. Other elements show their content only. Text that is not XML is shown as text.
 */
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Galdelin.Kiosk.Controls.Converters;

/// <summary>
/// Holds no state besides the static tag table, so one instance can convert any number of
/// documents; every call builds its HTML in a StringBuilder of its own.
/// </summary>
public class XamlToHtmlConverter : IXamlToHtmlConverter
{
    /// <summary>
    /// Keys are matched by local name with the default ordinal, case-sensitive comparer, so
    /// "paragraph" finds no tag. An element missing from the table is still walked: its text and
    /// children are written with no wrapper.
    /// </summary>
    private static readonly Dictionary<string, string> Tags = new()
    {
        ["FlowDocument"] = "div", ["Section"] = "div", ["Paragraph"] = "p", ["Run"] = "span", ["Span"] = "span",
        ["Bold"] = "b", ["Italic"] = "i", ["Underline"] = "u", ["Hyperlink"] = "a", ["List"] = "ul",
        ["ListItem"] = "li", ["Table"] = "table", ["TableRowGroup"] = "tbody", ["TableRow"] = "tr", ["TableCell"] = "td",
    };

    public string Convert(string xaml)
    {
        XElement root;
        try
        {
            // Whitespace is kept so that the space in <Run>a</Run> <Run>b</Run> reaches the output
            // as a text node.
            root = XElement.Parse(xaml, LoadOptions.PreserveWhitespace);
        }
        catch (XmlException)
        {
            // Input that is not well-formed XML, the empty string included, is shown as text: it
            // is encoded first and then its line breaks become <br/>, so "a<b\nc" gives
            // "a&lt;b<br/>c".
            return WebUtility.HtmlEncode(xaml).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        }

        var html = new StringBuilder();
        Write(root, html);
        return html.ToString();
    }

    /// <summary>
    /// Depth-first walk that appends to the shared builder. XCData derives from XText, so CDATA is
    /// encoded like text; comments and processing instructions fall through the second test and
    /// write nothing.
    /// </summary>
    private static void Write(XNode node, StringBuilder html)
    {
        if (node is XText text)
        {
            html.Append(WebUtility.HtmlEncode(text.Value));
            return;
        }

        if (node is not XElement element)
        {
            return;
        }

        string name = element.Name.LocalName;
        if (name == "LineBreak")
        {
            html.Append("<br/>");
            return;
        }

        // A dotted name is XAML property-element syntax such as Table.Columns; it is dropped
        // together with everything inside it.
        if (name.Contains('.'))
        {
            return;
        }

        Tags.TryGetValue(name, out string tag);
        if (tag != null)
        {
            html.Append('<').Append(tag);
            // Only a Hyperlink with a NavigateUri gets an href. The value is HTML-encoded so a
            // quote in it cannot end the attribute.
            if (tag == "a" && element.Attribute("NavigateUri")?.Value is { } uri)
            {
                html.Append(" href=\"").Append(WebUtility.HtmlEncode(uri)).Append('"');
            }

            // An empty style adds no attribute at all, so plain elements come out as bare tags
            // such as <p>.
            string style = Style(element);
            if (style.Length > 0)
            {
                html.Append(" style=\"").Append(WebUtility.HtmlEncode(style)).Append('"');
            }

            html.Append('>');
        }

        // A Run's Text attribute is written before its child nodes, so one that has both shows the
        // attribute text first.
        if (element.Attribute("Text")?.Value is { } runText)
        {
            html.Append(WebUtility.HtmlEncode(runText));
        }

        foreach (XNode child in element.Nodes())
        {
            Write(child, html);
        }

        // Tag is still null for elements outside the table, so they get no closing tag to match
        // the missing opening one.
        if (tag != null)
        {
            html.Append("</").Append(tag).Append('>');
        }
    }

    /// <summary>
    /// Builds the CSS declarations in a fixed order, each ending in ';', and returns the empty
    /// string when none of the five attributes is set or non-empty.
    /// </summary>
    private static string Style(XElement element)
    {
        var style = new StringBuilder();
        void Add(string attribute, string property, Func<string, string> value)
        {
            if (element.Attribute(attribute)?.Value is { Length: > 0 } text)
            {
                style.Append(property).Append(':').Append(value(text)).Append(';');
            }
        }

        Add("FontWeight", "font-weight", v => v.ToLowerInvariant());
        Add("FontStyle", "font-style", v => v.ToLowerInvariant());
        // A plain number gets px: "14" becomes 14px. "14pt" does not parse and passes as it is.
        // The invariant culture makes "12.5" parse whatever culture the machine uses.
        Add("FontSize", "font-size", v => double.TryParse(v, System.Globalization.CultureInfo.InvariantCulture, out _) ? v + "px" : v);
        // The colour is passed through unchanged, so a name such as Red and a hex value are both
        // written as given.
        Add("Foreground", "color", v => v);
        Add("TextAlignment", "text-align", v => v.ToLowerInvariant());
        return style.ToString();
    }
}
