/*
 * PAX card terminal driver over the ECR library.
 */
using Galdelin.Kiosk.Data.Enums;
using Microsoft.Extensions.Logging;

namespace PosTerminal.PAX;

public class PosPAX(ILogger<PosPAX> logger) : EcrPosDevice(logger)
{
    public override DeviceType DeviceType => DeviceType.Pos;

    protected override string ModelName => "PAX";
}
