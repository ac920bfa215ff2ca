/*
 * Turns a receipt, written in the printers' XML receipt markup, into HTML for the screen.
 */
namespace Galdelin.Kiosk.Controls.Converters;

public interface IXmlToHtmlConverter
{
    string Convert(string xml, bool isReceipt = false);
}
