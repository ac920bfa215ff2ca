/*
 * Builds one HTML tag string from a tag name, CSS classes, attributes and inner HTML, either
 * self-closing or with a closing tag. Names, values and inner HTML are written exactly as given,
 * without any encoding.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galdelin.Kiosk.Processing.Encashment
{
    internal class HtmlTagBuilder
    {
        private readonly string _tagName;
        /// <summary>
        /// The HashSet drops a class name that has already been added.
        /// </summary>
        private readonly HashSet<string> _cssClasses = new();
        private readonly Dictionary<string, string> _attributes = new();

        public HtmlTagBuilder(string tagName)
        {
            _tagName = tagName;
        }

        public string InnerHtml { get; set; }

        public bool IsAutoClose { get; set; }

        public void AddCssClass(string cssClass)
        {
            _cssClasses.Add(cssClass);
        }

        public void AddHtmlAttribute(string key, string value)
        {
            // A repeated key is joined with a semicolon, so adding style "a" and then "b" gives
            // style="a;b".
            if (_attributes.ContainsKey(key))
            {
                var oldValue = _attributes[key];
                _attributes[key] = oldValue + ";" + value;
            }
            else
            {
                _attributes[key] = value;
            }
        }
        
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("<{0}", _tagName);
            if (_cssClasses.Any())
            {
                // Each class is followed by a space, so the set {x, y} gives class="x y " with a
                // trailing space.
                sb.AppendFormat(" class=\"{0}\"", _cssClasses.Aggregate(string.Empty, (s, e) => s + e + " "));
            }

            if (_attributes.Any())
            {
                foreach (var attribute in _attributes)
                {
                    sb.AppendFormat(" {0}=\"{1}\"", attribute.Key, attribute.Value);
                }
            }

            // A self-closing tag ignores InnerHtml entirely.
            if (IsAutoClose)
            {
                sb.Append("/>");
            }
            else
            {
                sb.Append(">");
                // AppendLine puts a newline after the inner HTML, before the closing tag.
                sb.AppendLine(InnerHtml);
                sb.AppendFormat("</{0}>", _tagName);
            }

            return sb.ToString();
        }
    }
}
