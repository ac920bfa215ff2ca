/*
 * Startup task that switches the main display to the configured width and height through IDisplay,
 * but only when the UI settings ask for it. Settings are read through the SettingsManager each
 * time they are needed, so the task uses whatever settings are current when it runs. Errors are
 * logged and not rethrown.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Utilities.DisplayHelpers;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using SettingsConfig.Sections;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

internal class SetDisplayResolution : IAsyncAfterStartTask
{
    private readonly ILogger<SetDisplayResolution> _logger;
    private readonly SettingsManager               _settingsManager;
    private readonly IDisplay                      _display;

    protected Settings Settings => _settingsManager.Settings;

    protected UISettings UISettings => Settings.UISettings;

    public SetDisplayResolution(
        ILogger<SetDisplayResolution> logger,
        SettingsManager settingsManager,
        IDisplay display)
    {
        _logger = logger;
        _settingsManager = settingsManager;
        _display = display;
    }

    public async Task RunTaskAsync(CancellationToken token = default)
    {
        try
        {
            // Якщо потрібно встановити розір дисплею після запуску програми
            if (UISettings.SetDispalyResulitionAfrterStart && UISettings.MainDisplayResolution is not null)
            {
                // This runs only when the flag is set and a resolution exists; if the flag is set
                // but no resolution is configured, the task silently does nothing.
                _logger.LogInformation(
                    $"Встановлення роздільної здатності дисплея: {UISettings.MainDisplayResolution.Width}x{UISettings.MainDisplayResolution.Height}.");

                // Встановлюємо нове розширення
                await _display.SetDisplayResolutionAsync(
                    UISettings.MainDisplayResolution.Width,
                    UISettings.MainDisplayResolution.Height);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one from IDisplay, is logged here, so the task still
            // completes normally.
            _logger.Error(ex);
        }
    }

    public Task StopTaskAsync(CancellationToken token = default) => Task.CompletedTask;
}
