/*
 * Base printer with one added flag, UseCommands.
 */
namespace Interfaces.Printers
{
    public interface IWindowsPrinter : IBasePrinter
    {
        bool UseCommands { get; set; }
    }
}
