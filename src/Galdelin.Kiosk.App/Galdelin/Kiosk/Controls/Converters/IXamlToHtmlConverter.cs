/*
 * Turns a XAML flow document (the terms of use as the server keeps them) into HTML.
 */
namespace Galdelin.Kiosk.Controls.Converters;

public interface IXamlToHtmlConverter
{
    string Convert(string xaml);
}
