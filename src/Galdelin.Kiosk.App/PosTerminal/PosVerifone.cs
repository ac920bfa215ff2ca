/*
 * Verifone card terminal driver over the ECR library.
 */
using Galdelin.Kiosk.Data.Enums;
using Microsoft.Extensions.Logging;

namespace PosTerminal;

public class PosVerifone(ILogger<PosVerifone> logger) : EcrPosDevice(logger)
{
    public override DeviceType DeviceType => DeviceType.Pos;

    protected override string ModelName => "Verifone";
}
