/*
 * The USB port of a receipt printer on Windows, which BasePrinter opens there. libusb, which the
 * Linux port drives, runs on Windows as well, so the Windows port is the same port.
 */
namespace PrintersManager.PrinterTypes;

public class WindowsUSBPrinter : LinuxUSBPrinter
{
}
