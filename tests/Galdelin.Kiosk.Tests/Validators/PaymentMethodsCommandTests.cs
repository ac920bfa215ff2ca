/*
 * Starts the processing server, seeds it with two payment method types for POS serial "POS-A"
 * under POS pay method id 7, then starts a kiosk against it and runs the update-payment-methods
 * command twice. The run with the known serial must report two stored types, leave both in the
 * local store and save 7 as a kiosk property. The run with the serial "POS-B", which was not
 * seeded, must fail with the server's reply in its message and leave the stored types in place.
 * The kiosk and server are stopped in finally, even when an assertion fails.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Processing.Domain.Features;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Services;
using Interfaces.DB;

namespace Galdelin.Kiosk.Tests.Validators;

/// <summary>
/// 015's payment-methods command (040's result) from a started kiosk, against the processing
/// server stand-in holding the back office's methods for one POS serial.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class PaymentMethodsCommandTests
{
    /// <summary>
    /// Passed to StartKioskAsync as the started kiosk's id.
    /// </summary>
    private const int KioskId = 4715;

    [Fact]
    public async Task The_servers_methods_for_a_pos_serial_are_stored_and_an_unknown_serial_fails_with_a_message()
    {
        var server = await ProcessingStandIn.StartAsync();
        // Body posted to the server's stub endpoint: the POS pay method id 7 and two method types,
        // one verified and one not.
        var methods = JsonNode.Parse("""
            {"PosPayMethodId":7,"PaymentMethodTypes":[
              {"PayMethodId":11,"PayMethodTypeId":1,"IsPaymentMethodVerified":true},
              {"PayMethodId":12,"PayMethodTypeId":2,"IsPaymentMethodVerified":false}]}
            """);
        (await server.Http.PostAsJsonAsync("/stub/payment-methods?posSerial=POS-A", methods)).EnsureSuccessStatusCode();
        // The kiosk is given this server so that its command calls reach the seeded data; the
        // second tuple element is not needed.
        var (kiosk, _) = await DeviceStandIns.StartKioskAsync(server: server, kioskId: KioskId);
        try
        {
            var command = kiosk.Services.GetRequiredService<IUpdatePaymentMethodsDomainCommand>();
            var store = kiosk.Services.GetRequiredService<IDBPaymentMethodManager>();

            // Result is the number of method types stored, 2 here.
            DomainCommandResult<int> stored = await command.ExecuteAsync("POS-A");
            Assert.True(stored.Success, stored.Message);
            Assert.Equal(2, stored.Result);
            // Ordering by PayMethodId keeps the comparison independent of store order; the fourth
            // tuple element shows PaymentMethod equal to PayMethodId for each type (11 and 12).
            Assert.Equal([(11, 1, true, 11), (12, 2, false, 12)], store.GeveldeNixMethodTypes().OrderBy(m => m.PayMethodId)
                .Select(m => (m.PayMethodId, m.PayMethodTypeId, m.IsPaymentMethodVerified, m.PaymentMethod)));
            // The POS pay method id from the reply is kept as the string "7".
            Assert.Equal("7", kiosk.Services.GetRequiredService<IDBKioskProperties>().GetKioskProperty(KioskPropertyKeys.POSPaymentMethodId));

            // Nothing was seeded for "POS-B", so the expected message reports a 500 reply.
            DomainCommandResult<int> refused = await command.ExecuteAsync("POS-B");
            Assert.False(refused.Success);
            Assert.Equal(0, refused.Result);
            Assert.Equal("Unexpected reply from the server (500 InternalServerError).", refused.Message);
            // A failed run does not clear the two types stored by the first run.
            Assert.Equal(2, store.GeveldeNixMethodTypes().Count);
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
        }
    }
}
