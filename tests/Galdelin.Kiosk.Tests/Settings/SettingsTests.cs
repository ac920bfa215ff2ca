/*
 * Checks that SettingsManager reads back what it saved and recovers from broken files. Both tests
 * use the real folder at SettingsManager.SettingsPath and leave files there. The "Settings"
 * collection, with parallelization disabled, keeps them from running alongside any other test.
 */
using Garvifen.BusinessObjects.Printers;
using Gma.QrCodeNet.Encoding;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Settings;

/// <summary>
/// The settings live in the fixed folder the code names (/opt/galdelin.kiosk/Config/), shared by
/// the whole process, so these tests run one after another.
/// </summary>
[Collection("Settings")]
public class SettingsTests
{
    /// <summary>
    /// This joins a file name onto the manager's folder, where garvifen.config and gprs.config are
    /// kept.
    /// </summary>
    private static string Config(string name) => Path.Combine(SettingsManager.SettingsPath, name);

    [Fact]
    public void Saved_sections_are_read_back_by_a_new_manager()
    {
        using var first = new SettingsManager();
        var settings = first.Settings;
        settings.NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(7);
        settings.NetworkSettings.KioskApiURL = "http://127.0.0.1:5080/api/";
        settings.DeviceSettings.AutoSettlementTime = new TimeSpan(23, 30, 0);
        // The list is cleared first so that only the two ports below are saved, whatever an
        // earlier run left there.
        settings.PrintersSettings.Printers.Clear();
        settings.PrintersSettings.Printers.Add(new PrinterTypeSettings { Port = "/dev/usb/lp0" });
        settings.PrintersSettings.Printers.Add(new PrinterTypeSettings { Port = "/dev/ttyS1" });
        settings.PrintersSettings.QrErrorCorrectionLevel = ErrorCorrectionLevel.H;
        settings.LoggerSettings.CleanLogsEveryMonthPeriod = 5;
        first.Save();

        using var second = new SettingsManager();
        var read = second.Settings;
        Assert.Equal(TimeSpan.FromMinutes(7), read.NetworkSettings.ConnectionTimeout);
        Assert.Equal("http://127.0.0.1:5080/api/", read.NetworkSettings.KioskApiURL);
        Assert.Equal(new TimeSpan(23, 30, 0), read.DeviceSettings.AutoSettlementTime);
        Assert.Equal(new[] { "/dev/usb/lp0", "/dev/ttyS1" }, read.PrintersSettings.Printers.Select(p => p.Port));
        // DefaultPrinter reads as the first printer in the list, /dev/usb/lp0.
        Assert.Equal("/dev/usb/lp0", read.PrintersSettings.DefaultPrinter.Port);
        Assert.Equal(ErrorCorrectionLevel.H, read.PrintersSettings.QrErrorCorrectionLevel);
        Assert.Equal(5, read.LoggerSettings.CleanLogsEveryMonthPeriod);
    }

    [Fact]
    public void A_broken_main_file_is_restored_from_the_temporary_copy()
    {
        // Saving 17 and disposing the manager comes before the files are damaged.
        using (var manager = new SettingsManager())
        {
            manager.Settings.NotSendPaymentsLimit = 17;
            manager.Save();
        }

        File.WriteAllText(Config("garvifen.config"), "<Settings><broken");
        // Both the main settings file and the GPRS file are damaged.
        File.WriteAllText(Config("gprs.config"), "not xml");

        using var restored = new SettingsManager();
        // InitializedSuccess is static and reads false after a load that had to recover.
        Assert.False(SettingsManager.InitializedSuccess);
        Assert.Equal(17, restored.Settings.NotSendPaymentsLimit);
        // The recovered value is written back into the main file.
        Assert.Contains("<NotSendPaymentsLimit>17</NotSendPaymentsLimit>", File.ReadAllText(Config("garvifen.config")));
        // The non-XML gprs.config still loads as four entries.
        Assert.Equal(4, restored.GprsSettings.Settings.Length);
    }
}

/// <summary>Runs the settings tests apart from every other test, since the host writes the same files.</summary>
[CollectionDefinition("Settings", DisableParallelization = true)]
public class SettingsCollection
{
}
