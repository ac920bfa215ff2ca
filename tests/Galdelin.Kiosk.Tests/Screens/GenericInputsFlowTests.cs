using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.PaymentScreens;
using Galdelin.Kiosk.Tests.Services;

namespace Galdelin.Kiosk.Tests.Screens;

/// <summary>
/// A service's generic page with the fields the server describes: a street searched on the server
/// as the customer types, and a tariff picked from the server's list; the page's Next waits for
/// both, and the values picked go to the server's check and on to the cash page.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class GenericInputsFlowTests
{
    private const string NextDisabled = "[...document.querySelectorAll('button')].find(b => b.innerText.includes('ДАЛІ')).disabled";

    [Fact]
    public Task Street_searched_on_the_server_and_tariff_picked_from_its_list_go_to_the_check_and_the_cash_page() => Task.Run(async () =>
    {
        await using var kiosk = await CatalogueAndCashFlowTests.StartAsync(validatorPort: null);
        var inputs = JsonNode.Parse("""
            {"ServiceID":28,
             "Properties":[
               {"Type":"ListProperty","Key":"street","DisplayValue":"Вулиця","IsRequired":true,"KeyboardType":"Text"},
               {"Type":"SelectProperty","Key":"tariff","DisplayValue":"Тариф","IsRequired":true,
                "ItemsList":[{"Key":"1","Val":"Базовий"},{"Key":"2","Val":"Преміум"}]}],
             "LiveValues":{"street":[{"Key":"7","Val":"вул. Шевченка"},{"Key":"8","Val":"пров. Шевченківський"},{"Key":"9","Val":"вул. Франка"}]}}
            """);
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/generic-inputs", inputs)).EnsureSuccessStatusCode();
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts",
            new { ServiceID = 28, Props = new Dictionary<string, string> { ["street"] = "7", ["tariff"] = "2" } })).EnsureSuccessStatusCode();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.WaitForTextAsync("Communal", 120);
        await browser.TapUntilShownAsync("ПОШУК ПОСЛУГ", "СТАТУС ПЛАТЕЖУ");
        await browser.TypeAsync("28");
        await browser.WaitForTextAsync("Service 28");
        // The page opens the list of the first field to pick from; the customer leaves it for now.
        await browser.TapUntilShownAsync("Service 28", "Преміум");
        await browser.TapSelectorAsync(".popup-container .btn-back");
        await browser.WaitForTextAsync("Вулиця");

        // Nothing picked yet: Next stays off.
        Assert.True((bool)await browser.EvalAsync(NextDisabled));

        // The street's text goes to the server, which answers with the streets that hold it.
        await browser.TapSelectorAsync(".input-item-block .mi-root");
        await browser.PressKeysAsync("шевч");
        await browser.TapButtonAsync("ДАЛІ", last: true);
        await browser.WaitForTextAsync("пров. Шевченківський");
        Assert.DoesNotContain("вул. Франка", await browser.TextAsync());
        await browser.TapAsync("вул. Шевченка");
        await browser.WaitForAsync("!document.querySelector('.popup-container')", "the list closed");
        Assert.True((bool)await browser.EvalAsync(NextDisabled));

        // The tariff, picked from its list, sends the page to the server's check; the payer's name
        // next, then the cash page.
        await browser.TapSelectorAsync(".input-item-block button");
        await browser.TapAsync("Преміум");
        await browser.WaitForTextAsync("Введіть ваше П.І.Б.");
        var check = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Validate"));
        Assert.Equal(("generic_properties_validation", "7", "2"),
            ((string)check["RequestType"], (string)check["Props"]["street"], (string)check["Props"]["tariff"]));
        await browser.TypeAsync("Шевченко Тарас");
        await browser.WaitForTextAsync("Шевченко Тарас");
        await browser.TapUntilShownAsync("ДАЛІ", "ВНЕСІТЬ ГОТІВКУ");
    });
    [Fact]
    public Task Yes_no_field_shows_its_caption_and_its_ticked_box_goes_to_the_check() => Task.Run(async () =>
    {
        await using var kiosk = await CatalogueAndCashFlowTests.StartAsync(validatorPort: null);
        var inputs = JsonNode.Parse("""
            {"ServiceID":28,
             "Properties":[{"Type":"LogicalProperty","Key":"agree","DisplayValue":"Згода з умовами","IsRequired":true}]}
            """);
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/generic-inputs", inputs)).EnsureSuccessStatusCode();
        (await kiosk.Server.Http.PostAsJsonAsync("/stub/accounts",
            new { ServiceID = 28, Props = new Dictionary<string, string> { ["agree"] = "True" } })).EnsureSuccessStatusCode();

        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.WaitForTextAsync("Communal", 120);
        await browser.TapUntilShownAsync("ПОШУК ПОСЛУГ", "СТАТУС ПЛАТЕЖУ");
        await browser.TypeAsync("28");
        await browser.WaitForTextAsync("Service 28");
        await browser.TapUntilShownAsync("Service 28", "Згода з умовами");
        Assert.True((bool)await browser.EvalAsync(NextDisabled));

        // The box ticked, the answer goes to the server's check; the payer's name next.
        await browser.TapSelectorAsync(".input-item-block .green-checkbox label");
        await browser.WaitForAsync($"!({NextDisabled})", "Next, enabled once the box is ticked");
        await browser.TapUntilShownAsync("ДАЛІ", "Введіть ваше П.І.Б.");
        var check = Assert.Single(await kiosk.Server.ReceivedAsync("Payment/Validate"), b => (string)b["RequestType"] == "generic_properties_validation");
        Assert.Equal("True", (string)check["Props"]["agree"]);
    });
}
