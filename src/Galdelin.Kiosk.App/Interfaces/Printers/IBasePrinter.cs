/*
 * Base printer combining identity, state, events and font settings with open, init, identify, text
 * printing and cutting.
 */
namespace Interfaces.Printers
{
    public interface IBasePrinter : IPrinterInfo, IPrinterState, IPrinterEvents, IPrinterFont
    {
        void Open();

        void Close();

        void Init();

        bool Identify();

        void PrintText(string text, bool lineFeed);

        void FullCuttingPaper();
    }
}
