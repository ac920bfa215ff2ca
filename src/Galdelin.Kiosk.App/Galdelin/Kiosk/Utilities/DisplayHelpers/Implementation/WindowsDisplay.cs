/*
 * Changes the Windows screen resolution through user32. The current mode is read into a DEVMODE,
 * and its width, height and optionally its bit depth are overwritten. The new mode is then checked
 * with CDS_TEST and applied with CDS_UPDATEREGISTRY only if that check succeeds. Every outcome is
 * only logged, never thrown or returned. The method is async but awaits nothing, so it finishes
 * before returning its task.
 */
using System.Runtime.InteropServices;

using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Utilities.DisplayHelpers.Implementation;

public class WindowsDisplay : IDisplay
{
    /// <summary>
    /// ENUM_CURRENT_SETTINGS (-1) makes EnumDisplaySettings read the mode in use rather than a
    /// numbered entry from the mode list.
    /// </summary>
    private const int ENUM_CURRENT_SETTINGS = -1;
    private const int CDS_UPDATEREGISTRY = 0x00000001;
    private const int CDS_TEST = 0x00000002;
    private const int DISP_CHANGE_SUCCESSFUL = 0;
    private const int DISP_CHANGE_RESTART = 1;

    [DllImport("user32.dll")]
    public static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

    [DllImport("user32.dll", CharSet = CharSet.Ansi)]
    public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

    protected ILogger<WindowsDisplay> Logger { get; init; }

    public WindowsDisplay(ILogger<WindowsDisplay> logger)
    {
        Logger = logger;
    }

    public static Guid MonitorDeviceGuid = new("E6F07B5F-EE97-4a90-B076-33F57BF4EAA7");

    public async Task SetDisplayResolutionAsync(uint width = 1920, uint height = 1080, uint? bitsPerPel = null, string deviceName = null)
    {
        var devMode = new DEVMODE();
        // dmSize must be filled in before the first call, because the API uses it to know how
        // large a structure it was given.
        devMode.dmSize = (ushort)Marshal.SizeOf(typeof(DEVMODE));

        // A null deviceName addresses the current display device. If reading the current mode
        // fails, nothing is changed.
        if (!EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref devMode))
        {
            Logger.LogWarning("Не вдалося отримати поточні налаштування дисплея.");
            return;
        }

        // A match is only logged and does not return, so the same mode is still tested and
        // applied. When bitsPerPel is null, bit depth is left out of the comparison.
        if (devMode.dmPelsWidth == width && devMode.dmPelsHeight == height && (!bitsPerPel.HasValue || (bitsPerPel.HasValue && devMode.dmBitsPerPel == bitsPerPel.Value)))
            Logger.LogInformation($"Поточні налаштування дисплея ідентичні заданим ({width}x{height} {bitsPerPel} bit).");

        devMode.dmPelsWidth = width;
        devMode.dmPelsHeight = height;
        // A null bitsPerPel keeps the bit depth that was just read, for example 32 stays 32.
        devMode.dmBitsPerPel = bitsPerPel ?? devMode.dmBitsPerPel;

        devMode.dmFields = 0x00180000; // DM_PELSWIDTH | DM_PELSHEIGHT
        if (bitsPerPel.HasValue)
            devMode.dmFields |= 0x00040000; // DM_BITSPERPEL

        // CDS_TEST asks whether the mode would be accepted without switching to it. Any non-zero
        // result ends in the "not supported" log.
        int result = ChangeDisplaySettings(ref devMode, CDS_TEST);

        if (result == DISP_CHANGE_SUCCESSFUL)
        {
            // CDS_UPDATEREGISTRY applies the mode and also stores it, so it persists.
            result = ChangeDisplaySettings(ref devMode, CDS_UPDATEREGISTRY);

            switch (result)
            {
                case DISP_CHANGE_SUCCESSFUL:
                    Logger.LogInformation($"Роздільна здатність успішно змінена ({width}x{height} {bitsPerPel} bit).");
                    break;
                case DISP_CHANGE_RESTART:
                    Logger.LogInformation($"Зміни застосовані, потрібен перезапуск комп’ютера ({width}x{height} {bitsPerPel} bit).");
                    break;
                // Every other return code, such as a failure or bad-parameter code, is logged at
                // information level.
                default:
                    Logger.LogInformation($"Не вдалося застосувати зміни ({width}x{height} {bitsPerPel} bit).");
                    break;
            }
        }
        else
        {
            Logger.LogInformation($"Ця роздільна здатність не підтримується ({width}x{height} {bitsPerPel} bit).");
        }
    }

    /// <summary>
    /// Mirrors the native display DEVMODE, so the field order and widths must not change. The two
    /// strings are marshalled as fixed 32-character buffers.
    /// </summary>
    public struct DEVMODE
    {
        private const int CCHDEVICENAME = 32;
        private const int CCHFORMNAME = 32;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
        public string dmDeviceName;

        public ushort dmSpecVersion;
        public ushort dmDriverVersion;
        public ushort dmSize;
        public ushort dmDriverExtra;

        public uint dmFields;
        public int dmPositionX;
        public int dmPositionY;
        public uint dmDisplayOrientation;
        public uint dmDisplayFixedOutput;

        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
        public string dmFormName;

        public ushort dmLogPixels;
        public uint dmBitsPerPel;
        public uint dmPelsWidth;
        public uint dmPelsHeight;

        public uint dmDisplayFlags;
        public uint dmDisplayFrequency;
        public uint dmICMMethod;
        public uint dmICMIntent;
        public uint dmMediaType;
        public uint dmDitherType;
        public uint dmReserved1;
        public uint dmReserved2;
        public uint dmPanningWidth;
        public uint dmPanningHeight;
    }
}
