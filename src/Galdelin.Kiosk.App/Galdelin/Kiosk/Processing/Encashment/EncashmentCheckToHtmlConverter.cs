/*
 * Turns receipt markup, parsed as XML, into an HTML fragment by converting each top-level child of
 * the root in order. Font elements become paragraphs, barcode and qrcode elements become images,
 * and any other element keeps its own tag name. Depending on EmbedImages, an image source is
 * either a data URI generated locally or a remote service URL carrying the element's value. Text
 * is HTML-encoded with spaces made non-breaking, and HtmlTagBuilder assembles each tag string.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Utilities;

namespace Galdelin.Kiosk.Processing.Encashment
{
    internal class EncashmentCheckToHtmlConverter
    {
        /// <summary>
        /// The constructor is private, so callers go through the static ToHtml, which builds a
        /// converter and uses it once.
        /// </summary>
        private EncashmentCheckToHtmlConverter(string checkData, bool embedImages)
        {
            SourceData = checkData;
            EmbedImages = embedImages;
        }

        public string SourceData { get; protected set; }

        public bool EmbedImages { get; protected set; }

        public string ToHtml()
        {
            // XDocument.Parse throws XmlException on malformed markup, and nothing in this class
            // catches it.
            var el = XDocument.Parse(SourceData);

            var sb = new StringBuilder();

            if (el.Root != null)
            {
                var node = el.Root.FirstNode;
                while (node != null)
                {
                    sb.AppendLine(GetNodeHtml(node));
                    // Top-level text gets an extra line break after it, while elements are
                    // separated only by the newlines that AppendLine adds.
                    if (node.NodeType == XmlNodeType.Text) 
                    {
                        sb.AppendLine("<br/>");
                    }
                    node = node.NextNode;
                }
            }

            return sb.ToString();
        }

        public static string ToHtml(string checkData, bool embedImages = false)
        {
            var converter = new EncashmentCheckToHtmlConverter(checkData, embedImages);
            return converter.ToHtml();
        }

        internal HtmlTagBuilder GetTagBuilder(XNode node)
        {
            // The cast requires node to be an XElement, so a comment or processing-instruction
            // node would throw InvalidCastException.
            var el = (XElement)node;
            switch (el.Name.LocalName)
            {
                case "font":
                    return new HtmlTagBuilder("p");
                case "barcode":
                    var barcode = new HtmlTagBuilder("img");
                    barcode.IsAutoClose = true;

                    if (EmbedImages)
                    {
                        barcode.AddHtmlAttribute("src",
                            ImageHelper.GetBarcode128DataUri(el.Value, 2));
                        // The max-width rule keeps a generated image from growing wider than its
                        // container.
                        barcode.AddHtmlAttribute("style", "max-width:100%");
                    }
                    else
                        barcode.AddHtmlAttribute("src",
                            "http://barcode.tec-it.com/barcode.ashx?code=Code128&data=" + el.Value);
                    return barcode;
                case "qrcode":
                    var qrcode = new HtmlTagBuilder("img");
                    qrcode.IsAutoClose = true;

                    if (EmbedImages)
                    {
                        qrcode.AddHtmlAttribute("src", MessageImageHelper.GetQrCodeDataUri(el.Value, 6));
                        qrcode.AddHtmlAttribute("style", "max-width:100%");
                    }
                    else
                        qrcode.AddHtmlAttribute("src",
                            "http://api.qrserver.com/v1/create-qr-code/?color=000000&bgcolor=FFFFFF&data=" +
                            Uri.EscapeDataString(el.Value));
                    return qrcode;
                default: return new HtmlTagBuilder(el.Name.LocalName);
            }
        }

        public string GetNodeHtml(XNode node)
        {
            // A null node gives an empty string.
            if (node == null)
            {
                return string.Empty;
            }

            if (node is XText)
            {
                // Spaces become &nbsp; after encoding, so HTML rendering does not collapse runs of
                // spaces. For example, "Total:  5" gives "Total:&nbsp;&nbsp;5".
                return HttpUtility.HtmlEncode(((XText)node).Value).Replace(" ", "&nbsp;");
            }

            if (!(node is XElement))
            {
                return string.Empty;
            }

            var tag = GetTagBuilder(node);

            var el = (XElement)node;

            // Each of the element's child nodes is rendered in order, recursively, and newlines in
            // the rendered HTML become <br/> tags.
            var inner = new StringBuilder();
            foreach (var child in el.Nodes())
            {
                inner.Append(GetNodeHtml(child));
            }
            tag.InnerHtml = inner.ToString().Replace("\n", "<br/>");

            return tag.ToString();
        }
    }
}
