/*
 * Wires card payment terminal support into the service container: three brand drivers, a picker
 * returning the driver for a payment method, serial and network builders, payment and settlement
 * services, and two device search managers. Search managers and the settlement manager also run as
 * hosted services. Which search manager callers receive is decided per resolution from the kiosk's
 * connection-type setting.
 */
using DeviceManager.Builders;
using DeviceManager.Pos;
using DeviceManager.SearchManagers;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.PosTerminal;
using Microsoft.Extensions.DependencyInjection;
using PosTerminal;
using System;
using System.Collections.Generic;
using PosTerminal.PAX;
using PosConnectionType = Garvifen.BusinessObjects.Devices.ConnectionType;
using SettingsConfig;

namespace Galdelin.Kiosk.DeviceManager.Installers;

public static partial class PosInstaller
{
    /// <summary>
    /// Keys are enum member names, and the default string comparer makes lookup case-sensitive, so
    /// a setting of "usb" would not match "USB".
    /// </summary>
    private static readonly Dictionary<string, Type> _posConnectionTypes = new()
    {
        { nameof(PosConnectionType.USB), typeof(ComDeviceSearchManager<IPosTerminal>) },
        { nameof(PosConnectionType.TCP_IP), typeof(TcpIpDeviceSearchManager<IPosTerminal>) },
    };
    public static IServiceCollection AddPosDevices(this IServiceCollection services)
    {
        services.AddTransient<IPosTerminal, global::PosTerminal.PosTerminal>();

        services.AddSingleton<PosIngenico>();
        services.AddSingleton<PosVerifone>();
        services.AddSingleton<PosPAX>();

        // The picker is a singleton and the drivers are singletons, so every call for the same
        // method returns the same driver instance; a method outside the three cases throws
        // InvalidOperationException.
        services.AddSingleton<Func<PaymentMethod, IPosDevice>>(provider =>
        {
            return method =>
            {
                return method switch
                {
                    PaymentMethod.Pos => provider.GetRequiredService<PosIngenico>(),
                    PaymentMethod.PosVerifone => provider.GetRequiredService<PosVerifone>(),
                    PaymentMethod.PAX => provider.GetRequiredService<PosPAX>(),
                    _ => throw new InvalidOperationException($"Unknown payment method: {method}")
                };
            };
        });

        // Transient, so PosResolve runs again on every request for IPosDevice.
        services.AddTransient<IPosDevice>(provider =>
        {

            return PosResolve(provider);
        });

        services.AddTransient<IComPortDeviceBuilder<IPosTerminal>, PosBuilder>();
        services.AddTransient<IDeviceBuilder<IPosTerminal>>(provider
            => provider.GetRequiredService<IComPortDeviceBuilder<IPosTerminal>>());

        services.AddTransient<ITcpIpDeviceBuilder<IPosTerminal>, PosTcpIpBuilder>();

        // A second registration for the same interface: GetRequiredService returns this later one
        // (network builder), while GetServices yields both builders.
        services.AddTransient<IDeviceBuilder<IPosTerminal>>(provider
            => provider.GetRequiredService<ITcpIpDeviceBuilder<IPosTerminal>>());


        services.AddTransient<IPosPaymentManager, PosPaymentManager>();
        services.AddTransient<IPosSettlementManager, PosSettlementManager>();
        // The hosted instance is the one created at startup; because the registration is
        // transient, other resolutions get separate settlement managers.
        services.AddHostedService<IPosSettlementManager>(sp => sp.GetRequiredService<IPosSettlementManager>());

        services.AddTransient<ComDeviceSearchManager<IPosTerminal>>();
        services.AddHostedService<ComDeviceSearchManager<IPosTerminal>>(sp
            => sp.GetRequiredService<ComDeviceSearchManager<IPosTerminal>>());

        services.AddTransient<TcpIpDeviceSearchManager<IPosTerminal>>();
        services.AddHostedService<TcpIpDeviceSearchManager<IPosTerminal>>(sp
            => sp.GetRequiredService<TcpIpDeviceSearchManager<IPosTerminal>>());

        // Both search managers are hosted; this setting only chooses which one callers receive
        // through the interface.
        services.AddTransient<IDeviceSearchManager<IPosTerminal>>(provider
            => DeviceSearchManagerResolve(provider));

        return services;
    }


    private static IDeviceSearchManager<IPosTerminal> DeviceSearchManagerResolve(IServiceProvider provider)
    {
        var settings = provider.GetRequiredService<SettingsManager>();

        var posType = settings.Settings.DeviceSettings.PosConnectionType;

        // "TCP_IP" selects the TCP/IP manager; null, blank, or an unknown value such as "Serial"
        // falls back to the USB manager.
        var managerType = !string.IsNullOrWhiteSpace(posType) &&
                                  _posConnectionTypes.TryGetValue(posType, out var type)
            ? type
            : _posConnectionTypes[nameof(PosConnectionType.USB)];

        return (IDeviceSearchManager<IPosTerminal>)provider.GetRequiredService(managerType);
    }
}
