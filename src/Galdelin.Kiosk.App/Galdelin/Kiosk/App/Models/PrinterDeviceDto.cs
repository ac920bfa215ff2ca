/*
 * Printer state for the screens: text fields describing the device, plus button properties for a
 * test action and a re-initialise action.
 */
using Galdelin.Kiosk.App.ViewModels.Base.Buttons;

namespace Galdelin.Kiosk.App.Models
{
    public class PrinterDeviceDto
    {
        public string? ManufacturerName { get; set; }
        public string? ModelName { get; set; }
        public string? PortName { get; set; }
        public string? PrinterStateDesc { get; set; }
        public ButtonProps TestButton { get; set; }
        public ButtonProps ReInitBillButton { get; set; }
    }
}
