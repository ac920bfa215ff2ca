/*
 * Reads the light-theme period from the UI settings (LightThemeFrom/LightThemeTo, minutes from
 * midnight). Equal ends mean no period, which turns switching by time off.
 */
using SettingsConfig;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins;

public class SkinHelper
{
    private readonly SettingsManager _settingsManager;

    public SkinHelper(SettingsManager settingsManager)
    {
        _settingsManager = settingsManager;
    }

    public Task<LightThemePeriod?> GetLightThemePeriodAsync(CancellationToken token = default)
    {
        var ui = _settingsManager.Settings.UISettings;
        LightThemePeriod? period = ui.LightThemeFrom == ui.LightThemeTo
            ? null
            : new LightThemePeriod(ui.LightThemeFromTime, ui.LightThemeToTime);
        return Task.FromResult(period);
    }
}

/// <summary>
/// A daily period from From to To (times of day); one whose end is before its start runs over
/// midnight (22:00-06:00).
/// </summary>
public record LightThemePeriod(TimeSpan From, TimeSpan To)
{
    public bool Contains(DateTime time)
    {
        TimeSpan t = time.TimeOfDay;
        return From < To ? t >= From && t < To : t >= From || t < To;
    }

    /// <summary>The next start or end of the period after the given time.</summary>
    public DateTime GetNextBoundary(DateTime time)
    {
        DateTime Next(TimeSpan at)
        {
            DateTime today = time.Date + at;
            return today > time ? today : today.AddDays(1);
        }

        DateTime from = Next(From);
        DateTime to = Next(To);
        return from < to ? from : to;
    }
}
