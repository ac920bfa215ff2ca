/*
 * Hardware kinds with implicit values from Mainboard = 0 to HDD = 8, so new members belong at the
 * end.
 */
namespace Garvifen.BusinessObjects.HardwareInfo
{
    public enum HardwareType
    {
        Mainboard,
        SuperIO,
        CPU,
        RAM,
        GpuNvidia,
        GpuAti,
        TBalancer,
        Heatmaster,
        HDD,

        // Other names the callers use for the members above.
        Cpu = CPU,
        Ram = RAM,
        GpuAmd = GpuAti,
        Motherboard = Mainboard
    }
}
