/*
 * Prints an XML receipt template on one of the kiosk printers by walking the document node by
 * node. PrintCheck loads the template, picks and checks a printer, and hands the root to
 * PrintElement. PrintElement recurses through the tree: elements change font state or run loops,
 * conditions, images and paper cuts; text nodes get their %name% parameters replaced and are
 * printed as text, a barcode or a QR code; whitespace nodes become line breaks. The chosen
 * printer, the parameter dictionary and the loop counter are fields shared by the whole walk, so
 * one instance prints one receipt at a time. Font state is saved when each node is entered and
 * restored when it is left, so a tag's styling covers only its own subtree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Galdelin.Kiosk.Modules.SettingsConfig;
using SettingsConfig;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common.DI;
using PrintersManager.Printers.Other;
using Serilog;
using ILogger = Serilog.ILogger;
using SkiaSharp;

namespace PrintersManager
{
    public class CheckPrint : ICheckPrint
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<CheckPrint>();
        
        private readonly SettingsManager _settingsManager = DependencyManager.Resolve<SettingsManager>();

        /// <summary>
        /// Printer chosen by PrintCheck. Every PrintElement call prints to it and changes its
        /// FontSettings.
        /// </summary>
        private IPrinter _printer;
        /// <summary>
        /// The caller's parameter values. The for, is_equal and is_not_equal tags and text nodes
        /// look names up here after removing the % signs.
        /// </summary>
        private StringDictionary _parameters;
        private string _printData;
        /// <summary>
        /// Counter of the running for loop, used for the [i], [i--] and [i++] substitutions. Each
        /// for element counts in a local of its own and copies it here before every pass, so inside
        /// a nested loop it holds the inner loop's value and the outer loop keeps its own count.
        /// </summary>
        private int _iteratorValue;
        /// <summary>
        /// Whitespace nodes that are not printed the next time they are reached.
        /// </summary>
        private readonly HashSet<XmlNode> _skippedWhitespace = new HashSet<XmlNode>();

        public CheckPrint()
        {
            _printer = null;
            _parameters = null;
        }

        public virtual string DigitalSignature { get; protected set; }

        public virtual void PrintCheck(List<IPrinter> localPrinters, string printData, StringDictionary parameters, bool fullCutt,
            bool useSecondPrinter = false, bool checkPrinterState = true, bool isEncashment = false)
        {
            // Whitespace is preserved because PrintElement turns the whitespace nodes between tags
            // into line breaks.
            var xmll = new XmlDocument
            {
                PreserveWhitespace = true
            };
            _printData = printData;
            xmll.LoadXml(printData);
            if (xmll.DocumentElement == null)
                throw new InvalidOperationException("Чек не содержит корневого элемента!");
            // The root's printer attribute selects the printer index, and TryParse leaves 0 when
            // the attribute is missing or not a number. useSecondPrinter overrides it with index
            // 1. An index past the end falls back to the first printer: printer="3" with two
            // printers prints on the first one.
            int printerIndex;
            int.TryParse(GetAttrValue(xmll.DocumentElement, "printer"), out printerIndex);
            _printer = localPrinters.ElementAtOrDefault(useSecondPrinter ? 1 : printerIndex) ??
                       localPrinters.FirstOrDefault();
            _parameters = parameters;
            if (_printer == null)
                throw new InvalidOperationException("Принтер для печати не найден!");
            // When checkPrinterState is set, any state other than Ready stops the receipt before
            // anything is sent.
            if (checkPrinterState && (_printer.PrinterState != PrinterState.Ready))
                throw new InvalidOperationException("Печать чека. Статус принтера " +
                                                    Enum.GetName(_printer.PrinterState.GetType(),
                                                        _printer.PrinterState) +
                                                    " не позволяет распечатать чек");
            // Keeps the configured text-as-image mode, because a root with type="image" turns it
            // on for this receipt only and the saved value is written back after printing.
            var textAsImageSettings = _printer.PrinterTextAsImage;
            if (GetAttrValue(xmll.DocumentElement, "type") == "image")
            {
                _printer.PrinterTextAsImage = true;
            }

            // The root goes through PrintElement too, so its children are printed by the child
            // loop at the end of that method.
            try
            {
                PrintElement(xmll.DocumentElement);
                _printer.ResetPrintParams();
                // Image mode always ends with a full cut, even when fullCutt is false.
                if (fullCutt || _printer.PrinterTextAsImage)
                {
                    _printer.FullCuttingPaper();
                }
            }
            finally
            {
                _printer.PrinterTextAsImage = textAsImageSettings;
            }
        }

        /// <summary>
        /// Печать элемента.
        /// </summary>
        /// <param name="element">Элемент.</param>
        private void PrintElement(XmlNode element)
        {
            // Snapshot of the printer's font state, written back at the end of this call so that
            // tags such as b, font or barcode affect only their own subtree. QrCode is not part of
            // the snapshot; the text branch clears it after printing a code.
            var fontSettings = _printer.FontSettings.Font;
            var alignSettings = _printer.FontSettings.AlignType;
            var charSpaceSettings = _printer.FontSettings.CharSpacing;
            var underlineSettings = _printer.FontSettings.Underline;
            var boldSettings = _printer.FontSettings.Bold;
            var italicSettings = _printer.FontSettings.Italic;
            var barcodeSettings = _printer.FontSettings.Barcode;
            var barcodeTypeCSettings = _printer.FontSettings.BarcodeTypeC;
            var charSizeSettings = _printer.FontSettings.CharSize;

            switch (element.NodeType)
            {
                case XmlNodeType.Element:
                    // Tag names are lower-cased before matching. Unknown tags match no case and
                    // only have their children printed.
                    switch (element.Name.ToLower())
                    {
                        case "charspace":
                            // Only the value attribute is read, and a non-numeric value makes
                            // Convert.ToInt32 throw a FormatException.
                            foreach (XmlAttribute attribute in element.Attributes)
                                switch (attribute.Name)
                                {
                                    case "value":
                                        _printer.FontSettings.CharSpacing = Convert.ToInt32(attribute.Value);
                                        break;
                                }
                           
                            break;
                        case "cut_paper":
                            _printer.FullCuttingPaper();
                            // Waits one second after the cut before anything else is sent.
                            Thread.Sleep(1000);
                            break;
                        case "signature":
                            if (string.IsNullOrEmpty(element.InnerText))
                            {
                                element.InnerText = GetSignature();
                                DigitalSignature = element.InnerText;
                                if (!string.IsNullOrEmpty(element.InnerText))
                                    PrintElement(element);
                            }

                            break;
                        // The barcodetypec, b, i, u, barcode and qrcode tags only set a
                        // FontSettings flag. The flag reaches the text inside the tag through the
                        // child loop at the end, and the snapshot restore undoes it when the tag
                        // is left.
                        case "barcodetypec":
                            _printer.FontSettings.BarcodeTypeC = true;
                            break;
                        case "img":
                            var attributes = element.Attributes;
                            var src = attributes != null
                                ? attributes["src"]?.Value
                                : null;
                            if (string.IsNullOrEmpty(src))
                                break;
                            // The src URL is downloaded, decoded with SKBitmap.Decode and printed.
                            // Any failure (network error, non-success status or decode error) is
                            // logged and the rest of the receipt still prints.
                            try
                            {
                                SKBitmap skimg;
                                using (var client = new System.Net.Http.HttpClient())
                                {
                                    var resp = client.GetAsync(element.Attributes["src"].Value).Result;
                                    resp.EnsureSuccessStatusCode();
                                    var img = resp.Content.ReadAsStream();
                                    skimg = SKBitmap.Decode(img);
                                }
                                _printer.PrintImage(skimg);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, ex.Message);
                            }
                            
                            break;
                        // start_value and end_value are either literal numbers or %name%
                        // parameters. A missing parameter gives null from StringDictionary, so
                        // TryParse yields 0. The body is printed once for each value from start up
                        // to end-1. For example, start_value="0" and end_value="%count%" with
                        // count "3" print it with the counter at 0, 1 and 2; start >= end prints
                        // nothing.
                        case "for":
                            var startValue = element.Attributes["start_value"].Value;
                            var endValue = element.Attributes["end_value"].Value;

                            int start;
                            if (startValue.Contains("%"))
                                int.TryParse(_parameters[startValue.Replace("%", string.Empty)], out start);
                            else
                                int.TryParse(startValue, out start);

                            int end;
                            if (endValue.Contains("%"))
                                int.TryParse(_parameters[endValue.Replace("%", string.Empty)], out end);
                            else
                                int.TryParse(endValue, out end);

                            // Skips the whitespace node right after the for element, so the line
                            // break after the closing tag does not print as an extra empty line.
                            DeleteExtraWhitespace(element);

                            var loopValue = start;
                            while (loopValue < end)
                            {
                                _iteratorValue = loopValue;
                                // The for element prints its own children here, which is why the
                                // child loop at the end of this method skips for elements.
                                foreach (XmlNode childNode in element.ChildNodes)
                                {
                                    PrintElement(childNode);
                                }

                                loopValue++;
                            }

                            _iteratorValue = loopValue;

                            break;
                        case "font":
                            // The name, align and size attributes set the font, alignment and size
                            // for this subtree. Attribute names are matched without case, and a
                            // non-numeric size is ignored.
                            foreach (XmlAttribute attribute in element.Attributes)
                                switch (attribute.Name.ToLower())
                                {
                                    case "name":
                                        _printer.FontSettings.Font = PropertiesConverter.ToFont(attribute.Value);
                                        break;
                                    case "align":
                                        _printer.FontSettings.AlignType = PropertiesConverter.ToAlignType(attribute.Value);
                                        break;
                                    case "size":
                                        if (int.TryParse(attribute.Value, out var charSize))
                                            _printer.FontSettings.CharSize = charSize;
                                        break;
                                }

                            break;
                        case "br":
                            // Prints one line break, using the size from the nearest preceding
                            // font sibling.
                            SetFontSize(element);
                            _printer.PrintText(Environment.NewLine, false);
                            break;
                        case "b":
                            _printer.FontSettings.Bold = true;
                            break;
                        case "i":
                            _printer.FontSettings.Italic = true;
                            break;
                        case "u":
                            _printer.FontSettings.Underline = true;
                            break;
                        case "barcode":
                            _printer.FontSettings.Barcode = true;
                            break;
                        case "qrcode":
                            _printer.FontSettings.QrCode = true;
                            break;
                        // [i] is replaced in both values, [i--] only in value1 and [i++] only in
                        // value2. A value that contains % is used as a parameter name once every %
                        // is removed, and a missing parameter counts as an empty string. For
                        // example, value1="%pay%" with pay "card" and value2="card" prints the
                        // children.
                        case "is_equal":
                            var value1 = element.Attributes["value1"].Value;
                            var value2 = element.Attributes["value2"].Value;

                            if (value1.Contains("[i]"))
                                value1 = value1.Replace("[i]", _iteratorValue.ToString());
                            if (value2.Contains("[i]"))
                                value2 = value2.Replace("[i]", _iteratorValue.ToString());
                            if (value1.Contains("[i--]"))
                                value1 = value1.Replace("[i--]", (_iteratorValue - 1).ToString());
                            if (value2.Contains("[i++]"))
                                value2 = value2.Replace("[i++]", (_iteratorValue + 1).ToString());

                            string v1;
                            if (value1.Contains("%"))
                            {
                                v1 = _parameters.ContainsKey(value1.Replace("%", string.Empty))
                                    ? _parameters[value1.Replace("%", string.Empty)]
                                    : string.Empty;
                            }
                            else
                                v1 = value1;

                            string v2;
                            if (value2.Contains("%"))
                            {
                                v2 = _parameters.ContainsKey(value2.Replace("%", string.Empty))
                                    ? _parameters[value2.Replace("%", string.Empty)]
                                    : string.Empty;
                            }
                            else
                                v2 = value2;

                            // On a match the children are printed here, since the child loop at
                            // the end skips is_equal. Otherwise the whitespace node that follows
                            // is not printed, so the skipped block leaves no blank line.
                            if (v1.Equals(v2))
                            {
                                foreach (XmlNode childNode in element.ChildNodes)
                                {
                                    PrintElement(childNode);
                                }
                            }
                            else
                                DeleteExtraWhitespace(element);
                            
                            break;
                        // Uses the same substitutions as is_equal, but prints the children only
                        // when the two values differ.
                        case "is_not_equal":
                            {
                                var val1 = element.Attributes["value1"].Value;
                                var val2 = element.Attributes["value2"].Value;

                                if (val1.Contains("[i]"))
                                    val1 = val1.Replace("[i]", _iteratorValue.ToString());
                                if (val2.Contains("[i]"))
                                    val2 = val2.Replace("[i]", _iteratorValue.ToString());
                                if (val1.Contains("[i--]"))
                                    val1 = val1.Replace("[i--]", (_iteratorValue - 1).ToString());
                                if (val2.Contains("[i++]"))
                                    val2 = val2.Replace("[i++]", (_iteratorValue + 1).ToString());

                                string _v1;
                                if (val1.Contains("%"))
                                {
                                    _v1 = _parameters.ContainsKey(val1.Replace("%", string.Empty))
                                        ? _parameters[val1.Replace("%", string.Empty)]
                                        : string.Empty;
                                }
                                else
                                    _v1 = val1;

                                string _v2;
                                if (val2.Contains("%"))
                                {
                                    _v2 = _parameters.ContainsKey(val2.Replace("%", string.Empty))
                                        ? _parameters[val2.Replace("%", string.Empty)]
                                        : string.Empty;
                                }
                                else
                                    _v2 = val2;

                                if (!_v1.Equals(_v2))
                                {
                                    foreach (XmlNode childNode in element.ChildNodes)
                                    {
                                        PrintElement(childNode);
                                    }
                                }
                                else
                                    DeleteExtraWhitespace(element);
                            }
                            break;
                    }

                    break;
                case XmlNodeType.Text:
                    var text = element.InnerText;

                    //Parameter
                    var parameters = text.Split('%');
                    // The text is split on % and each piece is tried as a parameter name, with [i]
                    // replaced by the counter. When the name is found, "%piece%" is replaced with
                    // its value. "Total %sum% RUB" with sum "150" gives "Total 150 RUB".
                    // "%name[i]%" at counter 2 looks up name2. Pieces that are not found stay as
                    // they are, % signs included.
                    foreach (var parameter in parameters)
                    {
                        var key = parameter.Contains("[i]") ? parameter.Replace("[i]", _iteratorValue.ToString()) : parameter;
                        if (_parameters.ContainsKey(key))
                            text = text.Replace("%" + parameter + "%", _parameters[key]);
                    }

                    // After a for or condition block, whitespace-only lines are dropped from the
                    // text, so template indentation after the block does not print as blank lines.
                    if (element.PreviousSibling != null)
                    {
                        if (element.PreviousSibling.Name == "is_not_equal" || element.PreviousSibling.Name == "is_equal" || element.PreviousSibling.Name == "for")
                        {
                            text = Regex.Replace(text, @"^\s+$[\r\n]*", "", RegexOptions.Multiline);
                        }
                    }

                    // Flags set by an enclosing barcode, barcodetypec or qrcode tag turn this text
                    // into a code. Each flag is cleared after one use so that later text prints
                    // normally. When several flags are set, barcode wins, then barcodetypec, then
                    // qrcode.
                    if (_printer.FontSettings.Barcode)
                    {
                        _printer.PrintBarcode(text);
                        _printer.FontSettings.Barcode = false;
                    }
                    else if (_printer.FontSettings.BarcodeTypeC)
                    {
                        _printer.PrintBarcode(text);
                        _printer.FontSettings.BarcodeTypeC = false;
                    }
                    else if (_printer.FontSettings.QrCode)
                    {
                        _printer.PrintQrCode(text);
                        _printer.FontSettings.QrCode = false;
                    }
                    else
                        _printer.PrintText(text, false);
                    break;
                // Each whitespace node prints exactly one line break, however many it contains,
                // using the font size of the nearest preceding font sibling.
                case XmlNodeType.Whitespace:
                    if (_skippedWhitespace.Remove(element))
                        break;
                    SetFontSize(element);
                    _printer.PrintText(Environment.NewLine, false);
                    break;
            }

            // Children are printed here for every node except for and the two conditions, which
            // print their own children, and cut_paper, whose children are never printed.
            var elementName = element.Name.ToLower();
            foreach (XmlNode childNode in element.ChildNodes)
            {
                if (elementName != "for" && elementName != "is_equal" && elementName != "is_not_equal" && elementName != "cut_paper")
                    PrintElement(childNode);
            }

            // Writes back the snapshot taken on entry, so styling set inside this node does not
            // leak to its siblings.
            _printer.FontSettings.Font = fontSettings;
            _printer.FontSettings.AlignType = alignSettings;
            _printer.FontSettings.CharSize = charSizeSettings;
            _printer.FontSettings.CharSpacing = charSpaceSettings;
            _printer.FontSettings.Underline = underlineSettings;
            _printer.FontSettings.Bold = boldSettings;
            _printer.FontSettings.Italic = italicSettings;
            _printer.FontSettings.Barcode = barcodeSettings;
            _printer.FontSettings.BarcodeTypeC = barcodeTypeCSettings;
        }

        /// <summary>
        /// Delete Extra Whitespace after condition nodes
        /// </summary>
        /// <param name="element">Element</param>
        private void DeleteExtraWhitespace(XmlNode element)
        {
            // Only a whitespace node directly after the element is skipped. It stays in the loaded
            // document and is skipped only the next time it is reached, so a later pass over the
            // same siblings still sees it.
            if (element.NextSibling == null || element.NextSibling.NodeType != XmlNodeType.Whitespace)
                return;

            _skippedWhitespace.Add(element.NextSibling);
        }

        /// <summary>
        /// Зададим размер шрифта в зависимости от шрифтов в родителских элементах.
        /// </summary>
        /// <param name="element">Элемент.</param>
        private void SetFontSize(XmlNode element)
        {
            // The size comes from the previous sibling when that sibling is a font element,
            // otherwise from GetFontNode's search of the sibling's subtree. Only a numeric size
            // attribute is applied. With no previous sibling the current size stays.
            XmlNode fontNode = null;
            //Может XML документ содержит валидный элемент font, но не содержит font в нужной ветке.
            var @checkElement = element.PreviousSibling;
            if (@checkElement != null)
            {
                fontNode = @checkElement.Name == "font" ? @checkElement : GetFontNode(@checkElement);
            }
            if (fontNode != null && fontNode.Attributes != null)
            {
                var size = fontNode.Attributes["size"];
                if (size != null && int.TryParse(size.Value, out var charSize))
                {
                    _printer.FontSettings.CharSize = charSize;
                }
            }
        }

        private static XmlNode GetFontNode(XmlNode element)
        {
            // Returns the element itself when it is a font element. Otherwise it returns the first
            // font element found in the subtrees of the direct children, or null when there is
            // none.
            if (element != null)
            {
                if (element.Name == "font")
                {
                    return element;
                }
                if (element.HasChildNodes)
                {
                    var resultNode = (from XmlNode node in element.ChildNodes
                                      let fontNode = GetFontNode(node)
                                      where fontNode != null
                                      select fontNode).FirstOrDefault();
                    return resultNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Получить аттрибут по значению.
        /// </summary>
        /// <param name="element">Элемент.</param>
        /// <param name="name">Имя аттрибута.</param>
        /// <returns>Значение аттрибута.</returns>
        private static string GetAttrValue(XmlElement element, string name)
        {
            // Returns null when the element has no attribute with this name.
            if (element.HasAttributes && element.Attributes[name] != null)
                return element.Attributes[name].Value;
            return null;
        }

        /// <summary>
        /// Генерирует строковое представление цифровой подписи.
        /// </summary>
        /// <returns></returns>
        private string GetSignature()
        {
            return string.Empty;
        }
    }
}
