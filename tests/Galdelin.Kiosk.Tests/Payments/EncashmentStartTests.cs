using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.PR;
using Interfaces;

namespace Galdelin.Kiosk.Tests.Payments;

/// <summary>025's encashment as the program's start registers it (AddEncashmentManager), against the
/// processing server stand-in.</summary>
[Collection(CertificateStoreCollection.Name)]
public class EncashmentStartTests
{
    [Fact]
    public async Task Remote_encashment_is_refused_while_the_payments_receiver_is_not_ready()
    {
        var (kiosk, server) = await DeviceStandIns.StartKioskAsync(settings => settings.ValidatorSettings.AllowWorkWithOutValidator = false, kioskId: 4731);
        try
        {
            // No cash validator answers here: the receiver is in error, and the cassette is left alone.
            Assert.Equal(PrState.PR_ERROR, kiosk.Services.GetRequiredService<IPaymentsReceiver>().State);
            var result = await kiosk.Services.GetRequiredService<IEncashmentManager>().PerformRemoteEncashmentAsync(1);
            Assert.False(result.Result);
            Assert.Equal("Поточний стан модуля не дозволяє провести інкасацію", result.Comment);
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
        }
    }
}
