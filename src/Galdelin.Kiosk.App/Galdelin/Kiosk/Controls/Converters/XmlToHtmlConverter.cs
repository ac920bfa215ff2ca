/*
 * Shows a receipt as the printer would print it (CheckPrint): font sets alignment and size for its
 * subtree, b/i/u style the text, br and every whitespace node break the line, barcode text is shown
 * as text, qrcode text as a QR image, img by its src; cut_paper's content is not shown. A receipt
 * is wrapped in a div of class "receipt". Malformed XML throws (the caller shows the text instead).
 */
using System.Net;
using System.Text;
using System.Xml;
using QRCoder;

namespace Galdelin.Kiosk.Controls.Converters;

/// <summary>
/// Keeps no state between calls; each Convert builds its own document and builder.
/// </summary>
public class XmlToHtmlConverter : IXmlToHtmlConverter
{
    public string Convert(string xml, bool isReceipt = false)
    {
        // Whitespace must be kept, because every whitespace node between elements is what becomes
        // a line break further down; without it those breaks would vanish.
        var document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml(xml);

        var html = new StringBuilder();
        if (isReceipt)
        {
            html.Append("<div class=\"receipt\">");
        }

        // Only the children of the root are rendered; the root's own name and attributes are
        // ignored. After LoadXml succeeds there is always a root element.
        foreach (XmlNode child in document.DocumentElement!.ChildNodes)
        {
            Write(child, html, codeTag: null);
        }

        if (isReceipt)
        {
            html.Append("</div>");
        }

        return html.ToString();
    }

    private static void Write(XmlNode node, StringBuilder html, string codeTag)
    {
        switch (node.NodeType)
        {
            // A whitespace node gives exactly one <br/>, however many newlines it holds, so "\n\n
            // " between two elements is a single break.
            case XmlNodeType.Whitespace:
            case XmlNodeType.SignificantWhitespace:
                html.Append("<br/>");
                return;
            case XmlNodeType.Text:
            case XmlNodeType.CDATA:
                WriteText(node.Value ?? string.Empty, html, codeTag);
                return;
            case XmlNodeType.Element:
                break;
            default:
                return;
        }

        // The name is lower-cased, so <B> and <b> are treated alike. A name with no case below
        // writes nothing of its own, leaves close null, and still has its children written.
        string name = node.Name.ToLowerInvariant();
        string close = null;
        switch (name)
        {
            case "br":
                html.Append("<br/>");
                break;
            case "b":
            case "i":
            case "u":
                html.Append('<').Append(name).Append('>');
                close = $"</{name}>";
                break;
            case "font":
                // The style text comes only from fixed strings and an integer, so it is appended
                // without encoding.
                html.Append("<span style=\"").Append(FontStyle(node)).Append("\">");
                close = "</span>";
                break;
            case "barcode":
            case "barcodetypec":
            case "qrcode":
                // codeTag is a parameter, so it reaches this element's descendants only; text
                // after the closing barcode tag is written normally again.
                codeTag = name;
                break;
            case "img":
                string src = node.Attributes?["src"]?.Value;
                if (!string.IsNullOrEmpty(src))
                {
                    html.Append("<img src=\"").Append(WebUtility.HtmlEncode(src)).Append("\"/>");
                }
                // Children of img are never visited.
                return;
            case "cut_paper":
                // Returning here skips both the children and the closing step.
                return;
        }

        foreach (XmlNode child in node.ChildNodes)
        {
            Write(child, html, codeTag);
        }

        // Appending a null string adds nothing, so br, code elements and unknown elements close
        // nothing.
        html.Append(close);
    }

    private static string FontStyle(XmlNode font)
    {
        var style = new StringBuilder();
        string align = font.Attributes?["align"]?.Value?.Trim().ToLowerInvariant();
        // Both spellings of centre give center; left, justify or any other value adds no
        // alignment.
        if (align is "center" or "centre" or "right")
        {
            style.Append("display:block;text-align:").Append(align == "right" ? "right" : "center").Append(';');
        }

        // A missing or non-numeric size fails to parse and leaves the size out.
        if (int.TryParse(font.Attributes?["size"]?.Value, out int size))
        {
            // Size 1 gives 100%, 2 gives 150%, 3 gives 200%; 0 gives 50% and -1 gives 0%.
            style.Append("font-size:").Append(100 + (size - 1) * 50).Append("%;");
        }

        return style.ToString();
    }

    private static void WriteText(string text, StringBuilder html, string codeTag)
    {
        // Whitespace-only text inside a qrcode is not encoded as a code; it falls through and is
        // written as ordinary text.
        if (codeTag == "qrcode" && !string.IsNullOrWhiteSpace(text))
        {
            using var generator = new QRCodeGenerator();
            using QRCodeData data = generator.CreateQrCode(text.Trim(), QRCodeGenerator.ECCLevel.M);
            // The text was trimmed before encoding. GetGraphic(3) draws each module as 3 by 3
            // pixels, and the SVG is placed inline in the page.
            html.Append("<div class=\"receipt-qr\">").Append(new SvgQRCode(data).GetGraphic(3)).Append("</div>");
            return;
        }

        string encoded = WebUtility.HtmlEncode(text).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        // Each text node inside a barcode gets its own div, so text split by a child element
        // becomes two blocks.
        html.Append(codeTag is "barcode" or "barcodetypec" ? $"<div class=\"receipt-barcode\">{encoded}</div>" : encoded);
    }
}
