/*
 * Receipt printing with its text and a settable unsigned part.
 */
namespace Interfaces.Printers
{
    public interface IXmlCheckPrint : ICheckPrint
    {
        string Text { get; }
        string UnsignedPart { get; set; }
    }
}
