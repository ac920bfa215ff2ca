using System.Reflection;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.CreditCard;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.Tests.ScreensII;

/// <summary>
/// The screens' page logic run in the started program: a page is made as the renderer makes it,
/// its injected members taken from the program's container, and its handlers called as the
/// screen's buttons call them; what the customer sees next is the popup the program's UI manager
/// shows.
/// </summary>
[Collection(Galdelin.Kiosk.Tests.Services.CertificateStoreCollection.Name)]
public class ScreensIIStartTests
{
    private static T Page<T>(IServiceProvider services) where T : new()
    {
        var page = new T();
        for (Type? type = typeof(T); type != null; type = type.BaseType)
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (property.GetCustomAttribute<InjectAttribute>() != null)
                    try { property.SetValue(page, services.GetService(property.PropertyType)); }
                    catch (InvalidOperationException) { } // not registered at the start yet (another area's)
        return page;
    }

    [Fact]
    public async Task Card_and_iban_pages_refuse_numbers_with_wrong_check_digits()
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        await app.StartAsync();
        try
        {
            using var scope = app.Services.CreateScope();
            var popups = app.Services.GetRequiredService<PopupService>();
            var card = Page<CardNumberEnter>(scope.ServiceProvider);
            typeof(CardNumberEnterVM).GetProperty("Pan", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(card, "4111 1111 1111 1112");
            await card.OnNext();
            Assert.Equal(MessageBoxDefaultMessages.CardNumberIsIncorrect, ((dynamic)popups.Model).Message);

            // The IBAN page: 27 digits after UA whose check digits do not fit are refused with the
            // page's message (2411), and nothing goes to validation.
            var iban = Page<IbanEnter>(scope.ServiceProvider);
            var input = new RegexInput();
            typeof(RegexInput).GetProperty("Text")!.SetValue(input, "223223130000026007233566001");
            typeof(IbanEnter).GetProperty("Input", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(iban, input);
            await (Task)typeof(IbanEnter).GetMethod("OnNext", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(iban, null)!;
            Assert.Equal(scope.ServiceProvider.GetRequiredService<global::Interfaces.Languages.ILanguageContext>().Translate(2411), ((dynamic)popups.Model).Message);
        }
        finally
        {
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task Combined_card_page_advances_once_per_request_through_the_started_payment_context()
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        await app.StartAsync();
        try
        {
            var globals = app.Services.GetRequiredService<IClienveldeNixsContext>().GlobalVariables;
            Assert.False(CombinedPageAutoNext.Consume(globals));
            CombinedPageAutoNext.Request(globals);
            Assert.True(CombinedPageAutoNext.Consume(globals));
            Assert.False(CombinedPageAutoNext.Consume(globals));
        }
        finally
        {
            await app.StopAsync();
        }
    }
}
