using System.Net.Http.Json;
using Galdelin.Kiosk.Tests.Screens3;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.ScreensII;

/// <summary>
/// The client's verification by sharing documents from the Diia app, driven in the browser from the
/// program's start: the server refuses a card top-up of a client not verified (verification_required),
/// the kiosk offers the verification, shows the server's QR code and polls until the client has shared.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class DiiaVerificationFlowTests
{
    private sealed record Sharing(Guid RequestId, long VerificationId, string Link, string ClientFullName);

    [Fact]
    public Task Card_top_up_of_a_client_not_verified_shows_the_diia_qr_and_goes_on_once_the_documents_are_shared() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartValidatedOnlineAsync(new { });
        (await kiosk.Server.Http.PostAsync("/stub/verification-required?serviceId=1", null)).EnsureSuccessStatusCode();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");
        await browser.PressKeysAsync("4111111111111111");
        await browser.TapAsync("ДАЛІ");

        // Refused until verified: the kiosk offers the verification, and its one method shows the QR code.
        await browser.TapButtonAsync("ТАК", last: true);
        await browser.WaitForTextAsync("СКАНУЙТЕ QR-КОД");
        var sharing = Assert.Single(await kiosk.Server.Http.GetFromJsonAsync<Sharing[]>("/stub/diia"));
        Assert.Contains(sharing.RequestId.ToString("N"), sharing.Link);

        // Shared in the app: the kiosk's poll sees it and reloads the page the verification began on
        // (a reload clears the mark set here); the payment, validated again, goes on.
        await browser.EvalAsync("window.beforeSharing = true");
        (await kiosk.Server.Http.PostAsync($"/stub/diia/share?requestId={sharing.RequestId}&clientFullName=ШЕВЧЕНКО ТАРАС", null)).EnsureSuccessStatusCode();
        await browser.WaitForAsync("!window.beforeSharing && location.pathname === '/blazor/CreditCard/CardNumberEnter'", "the card page reloaded");
        await browser.TapAsync("Стерти все");
        await browser.PressKeysAsync("4111111111111111");
        await browser.TapAsync("ДАЛІ");
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
    });
}
