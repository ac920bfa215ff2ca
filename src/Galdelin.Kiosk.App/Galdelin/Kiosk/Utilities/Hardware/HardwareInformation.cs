/*
 * Answers hardware identity queries (processor, drive, mainboard, memory, video and OS details) by
 * forwarding each call to one HardwareInformationService shared by all instances. The caller's
 * cancellation token is passed through and the service's task is returned unchanged, so results,
 * delays and exceptions are exactly those of that service.
 */
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Utilities.Hardware.Implementation;

namespace Galdelin.Kiosk.Utilities.Hardware
{
    public class HardwareInformation : IHardwareInformation
    {
        /// <summary>
        /// Being static, this field gives every HardwareInformation instance the same service
        /// object.
        /// </summary>
        private static IHardwareInformation _hardwareInformation;

        /// <summary>
        /// Runs once for the type before any instance is used, so the service exists before any
        /// forwarding method is called.
        /// </summary>
        static HardwareInformation()
        {
            _hardwareInformation = new HardwareInformationService();
        }

        public Task<string> CpuName(CancellationToken token = default)
            => _hardwareInformation.CpuName(token);

        public Task<string> HDDName(CancellationToken token = default)
            => _hardwareInformation.HDDName(token);

        public Task<string> HDDSerialNumber(CancellationToken token = default)
            => _hardwareInformation.HDDSerialNumber(token);

        public Task<string> MotherBoardName(CancellationToken token = default)
            => _hardwareInformation.MotherBoardName(token);

        public Task<(string Os, string Version)> OsInfo(CancellationToken token = default)
            => _hardwareInformation.OsInfo(token);

        public Task<string> ProcessorId(CancellationToken token = default)
            => _hardwareInformation.ProcessorId(token);

        public Task<string> RAMName(CancellationToken token = default)
            => _hardwareInformation.RAMName(token);

        public Task<string> RAMSerial(CancellationToken token = default)
            => _hardwareInformation.RAMSerial(token);

        public Task<ulong?> TotalRAM(CancellationToken token = default)
            => _hardwareInformation.TotalRAM(token);

        public Task<ulong?> VideoAdapterRam(CancellationToken token = default)
            => _hardwareInformation.VideoAdapterRam(token);

        public Task<string> VideoName(CancellationToken token = default)
            => _hardwareInformation.VideoName(token);
    }
}
