/*
 * Names of the kiosk's configuration values kept in the KioskConfigSettings table: the member name
 * is the stored setting name, and device-specific keys are the device type's name followed by it.
 */
namespace Interfaces.DB.Enums;

public enum KioskConfigParameters
{
    DeviceName,
    DevicePort,
    Port,
    LastUsedAddress,
    KiosksComPorts,
    KiosksPrinterDriverState,
    Virtual_port_security,
    ENABLE_ROUTE_UPDATING,
    FIREWALL_ENABLE,
    FRAMEWORK_VERSION
}
