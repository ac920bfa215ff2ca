using System.Diagnostics;
using System.Net.Http.Json;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.User;
using Interfaces.Authorizer;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;

/// <summary>
/// The service menu's sign-in with a service card held to the contactless reader (pcscd's virtual
/// reader and the card stand-in) and its PIN typed on the page's keyboard.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class ServiceCardSignInTests
{
    [Fact]
    public async Task Engineer_signs_in_with_a_service_card_after_an_unknown_card_and_a_wrong_pin()
    {
        // The back office, before the kiosk's first check-in: the engineer and his approved card,
        // hashed with the server's pepper. The start's sync takes the users and then the cards.
        var server = await ServiceMenuTabsTests.ServerWithEngineerAsync();
        string pepper = (await server.Http.GetFromJsonAsync<ServiceCardPepperResponse>("/api/v1.0/Kiosk/Setting/ServiceCard/Pepper")).Pepper;
        byte[] salt = ServiceCardCrypto.NewSalt();
        var registration = new ServiceCardRegistration
        {
            RegistrationId = Guid.NewGuid().ToString("N"),
            CardHash = ServiceCardCrypto.HashCard("4111111111111111", Convert.FromBase64String(pepper)),
            PinHash = ServiceCardCrypto.HashPin("0420", salt),
            PinSalt = Convert.ToBase64String(salt),
            UserId = 5,
            RegisteredAt = DateTime.UtcNow.AddDays(-2),
        };
        (await server.Http.PostAsJsonAsync("/api/v1.0/Kiosk/Setting/ServiceCard/Register/Zip", ArchiverSerializer.ArchiveObject(registration))).EnsureSuccessStatusCode();
        (await server.Http.PostAsync($"/stub/service-cards/approve?registrationId={registration.RegistrationId}", null)).EnsureSuccessStatusCode();
        var (app, _) = await DeviceStandIns.StartKioskAsync(settings => settings.DeviceSettings.UseNfcReader = true, server);
        Process card = null;
        try
        {
            await using Browser browser = await ServiceMenuTabsTests.OpenSignInAsync(app);

            // A card not stored here nor on the server.
            card = DeviceStandIns.Card("5500000000000004", "2712", "mastercard");
            await browser.WaitForTextAsync("Картку не знайдено. Увійдіть за логіном і паролем", 40);
            var removed = new ManualResetEventSlim();
            EventHandler gone = (_, _) => removed.Set();
            app.Services.GetRequiredService<IDeviceSearchManager<INfcReader>>().Device.CardRemoved += gone;
            DeviceStandIns.Remove(card);
            card = null;
            // The next card is read only once the reader has seen this one go.
            Assert.True(removed.Wait(TimeSpan.FromSeconds(10)), "the card's removal was not seen");
            app.Services.GetRequiredService<IDeviceSearchManager<INfcReader>>().Device.CardRemoved -= gone;

            // The engineer's card, then a wrong PIN.
            card = DeviceStandIns.Card("4111111111111111", "2712");
            await browser.WaitForTextAsync("Картку розпізнано. Введіть пінкод і натисніть Далі", 40);
            DeviceStandIns.Remove(card);
            card = null;
            await browser.TapSelectorAsync(".password-line .mi-overlay");
            await browser.TypeAsync("0421");
            await browser.TapAsync("ДАЛІ");
            await browser.WaitForTextAsync("Невірний пінкод!");
            Assert.Equal(1, app.Services.GetRequiredService<IAuthorizer>().GetFailedAttempts());

            await browser.TapSelectorAsync(".password-line .mi-overlay");
            await browser.TapAsync("Стерти");
            await browser.TypeAsync("0");
            await browser.TapAsync("ДАЛІ");
            await browser.WaitForAsync("location.pathname.endsWith('/ServiceMenu/Main')", "the main menu");
            Assert.Equal(0, app.Services.GetRequiredService<IAuthorizer>().GetFailedAttempts());
        }
        finally
        {
            if (card != null)
                DeviceStandIns.Remove(card);
            app.Services.GetRequiredService<SettingsManager>().Settings.DeviceSettings.UseNfcReader = false;
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }
}
