/*
 * Provides the current cash desk settings and a Changed event for subscribers.
 */
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;

namespace Galdelin.Kiosk.Processing.CashDeskGateway;

public interface ICashDeskSettingsSource
{
    CashDeskSettings Current { get; }

    event EventHandler Changed;
}
