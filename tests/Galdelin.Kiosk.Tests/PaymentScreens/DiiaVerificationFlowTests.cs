using System.Net.Http.Json;
using Galdelin.Kiosk.Tests.Screens;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.PaymentScreens;

/// <summary>
/// The client's verification through the Diia app, driven in the browser from the program's start:
/// the server refuses a card top-up of a client not verified (verification_required), the kiosk
/// offers the verification, shows the server's QR codes and polls until the client has shared the
/// documents (and signed them, where the server asks).
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class DiiaVerificationFlowTests
{
    private sealed record Request(Guid RequestId, long VerificationId, string Kind, int? DocumentTypeId, string Link, string ClientFullName);

    /// <summary>Service 1 needs the client verified through the stand-in's pages (the query); a card top-up is refused and the verification accepted.</summary>
    private static async Task OfferedAsync(FlowKiosk kiosk, Browser browser, string query)
    {
        (await kiosk.Server.Http.PostAsync("/stub/verification-required?serviceId=1" + query, null)).EnsureSuccessStatusCode();
        await browser.TapAsync("Mobile");
        await browser.TapAsync("Card top-up");
        await browser.WaitForPageAsync("/CreditCard/CardNumberEnter");
        await browser.PressKeysAsync("4111111111111111");
        await browser.TapAsync("ДАЛІ");
        await browser.TapButtonAsync("ТАК", last: true);
    }

    /// <summary>The request the kiosk's QR code shows, once the kiosk has asked for it.</summary>
    private static async Task<Request> PendingAsync(FlowKiosk kiosk)
    {
        for (int i = 0; i < 120; i++, await Task.Delay(250))
            if ((await kiosk.Server.Http.GetFromJsonAsync<Request[]>("/stub/diia")).SingleOrDefault(r => r.ClientFullName == null) is { } pending)
                return pending;
        throw new TimeoutException("no pending Diia request");
    }

    private static async Task<HttpResponseMessage> DoneInAppAsync(FlowKiosk kiosk, Request request) =>
        await kiosk.Server.Http.PostAsync($"/stub/diia/share?requestId={request.RequestId}&clientFullName=ШЕВЧЕНКО ТАРАС", null);

    /// <summary>
    /// The last request done in the app: the kiosk's poll sees it and reloads the page the verification
    /// began on (a reload clears the mark set here), the card number kept; the payment, validated
    /// again (the kiosk starts that itself after the reload, but the reloaded page may miss its answer and a tap
    /// made as it loads: the payer taps again), goes on.
    /// </summary>
    private static async Task VerifiedAsync(FlowKiosk kiosk, Browser browser, Request request)
    {
        await browser.EvalAsync("window.beforeSharing = true");
        (await DoneInAppAsync(kiosk, request)).EnsureSuccessStatusCode();
        await browser.WaitForAsync("!window.beforeSharing", "the page reloaded");
        await browser.TapUntilShownAsync("ДАЛІ", "Введіть ваше П.І.Б. повністю:");
        await browser.WaitForPageAsync("/FullNameConfirm/EnterFullNamePage");
    }

    [Fact]
    public Task Card_top_up_of_a_client_not_verified_shows_the_diia_qr_and_goes_on_once_the_documents_are_shared() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartValidatedOnlineAsync(new { });
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await OfferedAsync(kiosk, browser, "");

        // Refused until verified: the kiosk offers the verification, and its one method shows the QR code.
        await browser.WaitForTextAsync("СКАНУЙТЕ QR-КОД");
        var sharing = await PendingAsync(kiosk);
        Assert.Contains(sharing.RequestId.ToString("N"), sharing.Link);
        await VerifiedAsync(kiosk, browser, sharing);
    });

    [Fact]
    public Task Documents_shared_then_signed_when_the_server_sends_the_sign_page_next() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartValidatedOnlineAsync(new { });
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await OfferedAsync(kiosk, browser, "&methods=DiiaQr,DiiaQrSign");
        await browser.WaitForTextAsync("СКАНУЙТЕ QR-КОД");
        var sharing = await PendingAsync(kiosk);
        (await DoneInAppAsync(kiosk, sharing)).EnsureSuccessStatusCode();

        // The poll sees the next page: the sign popup asks for a request of the new verification.
        var signing = await PendingAsync(kiosk);
        Assert.Equal(("sharing", "signing"), (sharing.Kind, signing.Kind));
        Assert.NotEqual(sharing.VerificationId, signing.VerificationId);
        await VerifiedAsync(kiosk, browser, signing);
    });

    [Fact]
    public Task The_document_type_chosen_is_the_one_the_sharing_request_asks_for() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartValidatedOnlineAsync(new { });
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await OfferedAsync(kiosk, browser, "&documentTypes=ID-картка,Закордонний паспорт");
        await browser.TapAsync("Закордонний паспорт");
        await browser.WaitForTextAsync("СКАНУЙТЕ QR-КОД");
        var sharing = await PendingAsync(kiosk);
        Assert.Equal(2, sharing.DocumentTypeId);
        await VerifiedAsync(kiosk, browser, sharing);
    });

    [Fact]
    public Task Two_step_popup_shares_the_documents_then_signs_them() => Task.Run(async () =>
    {
        await using var kiosk = await CardFlowTests.StartValidatedOnlineAsync(new { });
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await OfferedAsync(kiosk, browser, "&methods=DiiaQrInTwoStep,DiiaQrInTwoStep");
        await browser.WaitForTextAsync("надати документи через Застосунок Дія");
        (await DoneInAppAsync(kiosk, await PendingAsync(kiosk))).EnsureSuccessStatusCode();

        // The poll sees the popup named again with a new verification: its second step greets the client who shared.
        await browser.WaitForTextAsync("ШЕВЧЕНКО ТАРАС");
        var signing = await PendingAsync(kiosk);
        Assert.Equal("signing", signing.Kind);
        await VerifiedAsync(kiosk, browser, signing);
    });
}
