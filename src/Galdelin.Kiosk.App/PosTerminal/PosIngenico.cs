/*
 * Ingenico card terminal driver over the ECR library; the only brand the TCP/IP search looks for.
 */
using Galdelin.Kiosk.Data.Enums;
using Microsoft.Extensions.Logging;

namespace PosTerminal;

public class PosIngenico(ILogger<PosIngenico> logger) : EcrPosDevice(logger)
{
    public override DeviceType DeviceType => DeviceType.Ingenico;

    protected override string ModelName => "Ingenico";
}
