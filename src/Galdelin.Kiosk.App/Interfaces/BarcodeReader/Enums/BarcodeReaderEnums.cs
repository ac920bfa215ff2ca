/*
 * The barcode scanner's setting values kept in BarcodeReaderSettings and sent by the server in
 * UpdateConfigurationCommand. The first member of each is the value a new settings object starts
 * with, except where BarcodeReaderSettings sets another (Beep2700Hz, S8Normal, PowerOff).
 */
namespace Interfaces.BarcodeReader.Enums
{
    public enum BeepType { Beep2700Hz, Beep1600Hz, Beep4000Hz }

    public enum BeepVolume { Loud, Medium, Low }

    public enum ConvertCase { None, Upper, Lower }

    public enum ParityCheck { None, Odd, Even }

    public enum DataBits { Eight, Seven }

    public enum StopBits { One, Two }

    public enum USBCountryKeyboardType { US, Ukraine, Russia }

    public enum Illumination { Normal, AlwaysOn, Off }

    public enum Sensitivity { S8Normal, Low, High }

    public enum Modes { PowerOff, Manual, Continuous, Sense }

    public enum AreaDecoding { Full, Specific }
}
