/*
 * Renders a receipt template to plain text instead of printing it. PrintCheck only stores the
 * parameters and puts the rendered string into Text; the printers and the other arguments are not
 * used. Rendering works on the raw string with regular expressions. First the for blocks are
 * expanded, then every remaining %name% is replaced, and then the <signature/> marker is removed,
 * with the text at that point kept in UnsignedPart. Tags other than for stay in the text
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Serilog;

namespace PrintersManager
{
    public class XmlCheckPrint : CheckPrint, IXmlCheckPrint
    {
        /// <summary>
        /// Non-greedy, so a match runs from &lt;for to the first &lt;/for&gt; after it.
        /// </summary>
        private const string ForPattern = @"<for [\s\S]+?</for>";
        /// <summary>
        /// Matches the shortest %...% run. A lone % with no partner is left unchanged.
        /// </summary>
        private const string ParameterPattern = @"%.+?%";
        /// <summary>
        /// Matches a quoted value, empty quotes included; used to read the start and end values
        /// from the open tag.
        /// </summary>
        private const string BracesPattern = "\"(.+?)?\"";

        private const string SignaturePattern = "<signature/>";
        private const string SignatureTag = "<signature>*</signature>";

        private StringDictionary _checkParameters;
        
        public string Text { get; set; }

        public string UnsignedPart { get; set; }

        public override string DigitalSignature { get; protected set; }

        public XmlCheckPrint()
        {
            
        }

        public override void PrintCheck(List<IPrinter> localPrinters, string printData, StringDictionary parameters, bool fullCutt,
            bool useSecondPrinter = false, bool checkPrinterState = true, bool isEncashment = false)
        {
            _checkParameters = parameters;
            var replacedInput = ReplaceParameters(printData);
            Text = replacedInput;
        }

        /// <summary>
        /// Рекурсивно заменить все [For]
        /// </summary>
        /// <param name="input">Строка</param>
        /// <returns>string</returns>
        private string ReplaceForMatches(string input)
        {
            return Regex.Replace(input, ForPattern, ForMatchEvaluator);
        }

        /// <summary>
        /// Заменить все найденные параметры на строке
        /// </summary>
        /// <param name="input">Строка</param>
        /// <returns>string</returns>
        private string ReplaceParameters(string input)
        {
            // For blocks are expanded first, so %name[i]% inside a body is resolved with the loop
            // index instead of being looked up literally and blanked.
            if (Regex.IsMatch(input, ForPattern))
                input = ReplaceForMatches(input);
            input = Regex.Replace(input, ParameterPattern, ValueMatchEvaluator);

            // Only the first <signature/> is removed. UnsignedPart receives the rendered text
            // without it.
            if (input.Contains(SignaturePattern))
            {
                var insertPosition = input.IndexOf(SignaturePattern, StringComparison.Ordinal);
                input = input.Remove(insertPosition, SignaturePattern.Length);
                UnsignedPart = input; 
                input = ReplaceSignatureMatch(input, insertPosition);
            }
          
            return input;
        }

        private string ReplaceSignatureMatch(string input, int insertPosition)
        {
            return input;
        }

        /// <summary>
        /// Renders one loop iteration. Each %...% match has [i] replaced by the index and is looked
        /// up once; then every [i] in the body is replaced and the keys are swapped for their
        /// values. With index 1, "%qty[i]% x %name[i]%" becomes "%qty1% x %name1%" and then the
        /// values of qty1 and name1. Missing names become empty strings.
        /// </summary>
        private string ReplaceParameters(string input, int index)
        {
            if (Regex.IsMatch(input, ForPattern))
                input = ReplaceForMatches(input);
            var matchCollection = Regex.Matches(input, ParameterPattern);

            var dictParameters = new Dictionary<string, string>();
            foreach (Match match in matchCollection)
            {
                var key = match.Value;
                key = key.Replace("[i]", index.ToString());

                if (!dictParameters.ContainsKey(key))
                    dictParameters.Add(key, GetParameterValue(key));
            }

            input = input.Replace("[i]", index.ToString());
            input = dictParameters.Aggregate(input, (current, pair) => current.Replace(pair.Key, pair.Value));
            return input;
        }

        private string ValueMatchEvaluator(Match match)
        {
            var parameter = match.Value.Replace("%", string.Empty);
            return GetParameterValue(parameter);
        }

        /// <summary>
        /// Removes the % signs and returns an empty string for an unknown name, so an unknown
        /// parameter disappears from the output.
        /// </summary>
        private string GetParameterValue(string key)
        {
            key = key.Replace("%", string.Empty);
            return _checkParameters.ContainsKey(key) ? _checkParameters[key] : string.Empty;
        }

        private string ForMatchEvaluator(Match match)
        {
            // Takes the open tag up to the first '>' and substitutes its parameters. The first two
            // quoted values are then used as start and end, whatever the attribute names or order.
            // At least two quoted values are required or the indexing throws, and non-numeric
            // values become 0.
            var openTagValue = match.Value.Substring(0, match.Value.IndexOf(">", StringComparison.InvariantCulture) + 1);

            var replacedOpenTagValue = ReplaceParameters(openTagValue);
            var numbersBetweenBracesMatchCollection = Regex.Matches(replacedOpenTagValue, BracesPattern);
            var startValue = numbersBetweenBracesMatchCollection[0].Value;
            var endValue = numbersBetweenBracesMatchCollection[1].Value;
            int start;
            int.TryParse(startValue.Substring(1, startValue.Length - 2), out start);
            int end;
            int.TryParse(endValue.Substring(1, endValue.Length - 2), out end);

            // The body lies between the open tag and the last 6 characters, which is the length of
            // "</for>".
            var closeTagValue = match.Value.Substring(openTagValue.Length, match.Value.Length - 6 - openTagValue.Length);

            var sb = new StringBuilder();
            // Each iteration is rendered and ended with a newline, so start "0" and end "3" give
            // three lines. When start >= end, the whole block is replaced by an empty string.
            for (var i = start; i < end; i++)
            {
                sb.AppendLine(ReplaceParameters(closeTagValue, i));
            }

            return sb.ToString();
        }
    }
}
