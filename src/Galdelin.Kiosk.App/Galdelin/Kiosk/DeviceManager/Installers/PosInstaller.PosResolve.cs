/*
 * The second half of PosInstaller: picks the card terminal driver for the POS type setting, a
 * PaymentMethod name compared without case. An empty or unknown name means the Ingenico terminal
 * (PaymentMethod.Pos); a payment method that no driver serves makes the picker throw.
 */
using Galdelin.Kiosk.Data.Enums;
using Interfaces.PosTerminal;
using Microsoft.Extensions.DependencyInjection;
using SettingsConfig;

namespace Galdelin.Kiosk.DeviceManager.Installers;

public static partial class PosInstaller
{
    private static IPosDevice PosResolve(IServiceProvider provider)
    {
        var posType = provider.GetRequiredService<SettingsManager>().Settings.DeviceSettings.PosType;

        var method = Enum.TryParse<PaymentMethod>(posType, ignoreCase: true, out var parsed)
            ? parsed
            : PaymentMethod.Pos;

        return provider.GetRequiredService<Func<PaymentMethod, IPosDevice>>()(method);
    }
}
