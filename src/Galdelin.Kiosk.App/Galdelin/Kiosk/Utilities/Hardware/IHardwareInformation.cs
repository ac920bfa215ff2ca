/*
 * Contract for asynchronous, cancellable hardware and operating-system queries. Names and serials
 * come back as strings, while video and total RAM sizes are nullable ulongs. OsInfo returns name
 * and version together as one tuple.
 */
namespace Galdelin.Kiosk.Utilities.Hardware;

public interface IHardwareInformation
{
    Task<string> CpuName(CancellationToken token = default);

    Task<string> ProcessorId(CancellationToken token = default);

    Task<string> VideoName(CancellationToken token = default);

    Task<ulong?> VideoAdapterRam(CancellationToken token = default);

    Task<string> HDDName(CancellationToken token = default);

    Task<string> HDDSerialNumber(CancellationToken token = default);

    Task<string> RAMName(CancellationToken token = default);

    Task<ulong?> TotalRAM(CancellationToken token = default);

    Task<string> MotherBoardName(CancellationToken token = default);

    Task<string> RAMSerial(CancellationToken token = default);

    Task<(string Os, string Version)> OsInfo(CancellationToken token = default);
}
