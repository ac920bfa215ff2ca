using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Data.Handlers.Requests.Users;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Services;
using Interfaces.Authorizer;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Readers.Nfc;
using MediatR;
using Microsoft.EntityFrameworkCore;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Screens3;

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
        var (app, server) = await DeviceStandIns.StartKioskAsync(settings => settings.DeviceSettings.UseNfcReader = true);
        Process card = null;
        try
        {
            await using Browser browser = await Browser.OpenAsync(app.Urls.First() + "/blazor/ServiceMenu/Authorization");
            await browser.WaitForTextAsync("Пароль:");
            await Task.Delay(1000); // the page opens the reader after its first render
            var cards = app.Services.GetRequiredService<IDBServiceCardManager>();
            // The start's sync takes the pepper and the card list from the server: the card is stored after it.
            string raw = null;
            for (int i = 0; i < 80 && string.IsNullOrEmpty(raw = await cards.GetServiceCardPepperAsync()); i++)
                await Task.Delay(250);
            await Task.Delay(2000);
            // The engineer and his approved card, as the server's syncs store them.
            using (IServiceScope scope = app.Services.CreateScope())
                await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new UpdateUsers(
                [
                    new User { Id = 5, Login = "eng", Name = "Engineer", Password = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("2580"))), UserRoleId = 7 },
                ]));
            byte[] pepper = Convert.FromBase64String(raw);
            byte[] salt = ServiceCardCrypto.NewSalt();
            await cards.UpsertApprovedServiceCardAsync(new ServiceCardRecord
            {
                CardHash = ServiceCardCrypto.HashCard("4111111111111111", pepper),
                PinHash = ServiceCardCrypto.HashPin("0420", salt),
                PinSalt = Convert.ToBase64String(salt),
                UserId = 5,
                RegisteredAt = DateTime.UtcNow.AddDays(-2),
                ApprovedAt = DateTime.UtcNow.AddDays(-1),
                RegistrationId = Guid.NewGuid().ToString("N"),
            });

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
            // kiosk.db is the process's: the engineer, his card and the pepper leave with this kiosk.
            await using (var context = app.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                await context.Users.Where(u => u.Id == 5).ExecuteDeleteAsync();
                await context.ServiceCards.ExecuteDeleteAsync();
                await context.ServiceCardSecrets.ExecuteDeleteAsync();
            }
            app.Services.GetRequiredService<SettingsManager>().Settings.DeviceSettings.UseNfcReader = false;
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }
}
