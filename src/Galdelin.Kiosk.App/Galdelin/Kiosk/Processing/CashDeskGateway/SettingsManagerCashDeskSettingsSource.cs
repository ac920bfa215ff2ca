/*
 * Exposes the cash-desk section of the current settings and raises a single Changed event for any
 * change that may affect it. It listens at three levels: the manager replacing its Settings object
 * or reporting an external change, the Settings object replacing its cash-desk section, and
 * property changes inside that section. When an upper level changes, Attach moves the lower
 * subscriptions to the new objects, so events from replaced instances stop arriving.
 */
using System.ComponentModel;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using SettingsConfig;

namespace Galdelin.Kiosk.Processing.CashDeskGateway;

/// <summary>
/// Налаштування каси — із <see cref="SettingsManager"/>. Подія <see cref="Changed"/> спрацьовує,
/// коли змінюються налаштування менеджера, секція каси або її властивості.
/// </summary>
public sealed class SettingsManagerCashDeskSettingsSource : ICashDeskSettingsSource, IDisposable
{
    private readonly SettingsManager _settingsManager;

    private Settings? _settings;
    private CashDeskSettings? _section;

    public SettingsManagerCashDeskSettingsSource(SettingsManager settingsManager)
    {
        _settingsManager = settingsManager;
        _settingsManager.PropertyChanged += OnManagerPropertyChanged;
        _settingsManager.SettingIsChangedExternally += OnExternalChange;

        Attach();
    }

    /// <summary>
    /// Reads through the manager on every call rather than from the cached field, so it always
    /// reflects the manager's current objects.
    /// </summary>
    public CashDeskSettings? Current => _settingsManager.Settings?.CashDeskSettings;

    public event EventHandler? Changed;

    private void OnManagerPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(SettingsManager.Settings))
        {
            return;
        }

        // Re-attaches before raising Changed, so edits to the new section are already observed by
        // the time handlers run.
        Attach();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void OnExternalChange(object? sender, EventArgs e)
    {
        Attach();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void OnSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(Settings.CashDeskSettings))
        {
            return;
        }

        Attach();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void OnSectionPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Attach()
    {
        // Unsubscribes from the previously held objects first. Without this step, replaced objects
        // would keep raising events into this source.
        if (_settings is not null)
        {
            _settings.PropertyChanged -= OnSettingsPropertyChanged;
        }

        if (_section is not null)
        {
            _section.PropertyChanged -= OnSectionPropertyChanged;
        }

        // Either value may be null. Missing settings or a missing section simply leaves the
        // matching subscription out.
        _settings = _settingsManager.Settings;
        _section = _settings?.CashDeskSettings;

        if (_settings is not null)
        {
            _settings.PropertyChanged += OnSettingsPropertyChanged;
        }

        if (_section is not null)
        {
            _section.PropertyChanged += OnSectionPropertyChanged;
        }
    }

    public void Dispose()
    {
        _settingsManager.PropertyChanged -= OnManagerPropertyChanged;
        _settingsManager.SettingIsChangedExternally -= OnExternalChange;

        if (_settings is not null)
        {
            _settings.PropertyChanged -= OnSettingsPropertyChanged;
        }

        if (_section is not null)
        {
            _section.PropertyChanged -= OnSectionPropertyChanged;
        }
    }
}
