using Galdelin.Kiosk.App;
using Galdelin.Kiosk.App.MediatR;
using Galdelin.Kiosk.App.MediatR.Commands;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.Certificates;
using Interfaces.DB;
using MediatR;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;
using Currency = Galdelin.Kiosk.Data.Model.Payments.Currency;
using PaymentMethodType = Galdelin.Kiosk.Data.Model.Payments.PaymentMethodType;
using Provider = Galdelin.Kiosk.Data.Model.Services.Provider;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The payment-method choice (AddKioskServices' PaymentMethodSelector) as the catalogue reaches it:
/// the LoadService request a service button sends, and the card page's
/// LoadPaymentMethodSelectionIfNeeded, on the program's services over kiosk.db's services and the
/// methods' types the processing server hands on. The kiosk's certificate (its terminal id makes
/// the payments' ids) is in its store before the program's services are built.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class PaymentMethodSelectorTests
{
    private const int KioskId = 4731;
    private const string EntryPage = "Communal/CommunalAccountEnter";

    [Fact]
    public async Task A_service_payable_by_card_and_nfc_takes_its_first_one_and_one_with_neither_asks_the_customer()
    {
        CertificateStoreCollection.ImportKiosk(KioskId);
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        var certificates = app.Services.GetRequiredService<ICertificateAccessor>();
        try
        {
            // The methods' types as the payment-methods command stores them: 9 a POS card, 200 NFC,
            // 1 cash; method 77 has no type.
            app.Services.GetRequiredService<IDBPaymentMethodManager>().UpdatePaymentMethodTypes(
            [
                new PaymentMethodType { PayMethodId = 9, PaymentMethod = 9, PayMethodTypeId = 4 },
                new PaymentMethodType { PayMethodId = 200, PaymentMethod = 200, PayMethodTypeId = 10 },
                new PaymentMethodType { PayMethodId = 1, PaymentMethod = 1, PayMethodTypeId = 1 },
            ]);
            app.Services.GetRequiredService<IPaymentMethodTypeManager>().RefreshMappingData();
            await using (var context = app.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                var currency = new Currency { Id = 980, Name = "UAH" };
                var group = new ServiceGroup { Id = 1, Name = "Communal" };
                var provider = new Provider { Id = 1, IsActive = true };
                Service Payable(int id, params int[] methods) => new()
                {
                    Id = id, Name = $"s{id}", EntryPage = EntryPage, Currency = currency, ServiceGroup = group, Provider = provider,
                    Activated = true, PayMin = 1, PayMax = 5000,
                    Commissions = methods.Select((m, i) => new Commission { Id = id * 10 + i, PaymentMethod = m, AmountTo = 100000, Rate = 0.01m }).ToList(),
                };
                context.Services.AddRange(Payable(3, 1, 200, 9), Payable(4, 1, 77));
                await context.SaveChangesAsync();
            }
            var mediator = app.Services.GetRequiredService<IMediator>();
            var payments = app.Services.GetRequiredService<IClienveldeNixsContext>();
            var pages = new List<string>();
            app.Services.GetRequiredService<IRouterContext>().Subscribe(next => pages.Add(next.Url));

            // Cash, NFC and card: cash is not chosen for the customer, NFC (first in the list) is,
            // and the service's own page opens; the card page then asks for nothing more.
            await mediator.Send(new LoadService(new ServiceDto { Id = 3, Name = "s3" }));
            Assert.Equal((3, 200, 200), (payments.CurrentServiceId, payments.PaymentMethod, payments.CurrentItem.PaymentMethod));
            Assert.Equal(["/blazor/" + EntryPage], pages);
            Assert.False(await mediator.Send(new LoadPaymentMethodSelectionIfNeeded()));

            // The next customer: cash and a method without a type leave nothing to choose for them,
            // so the method page opens, and the card page opens it again.
            await payments.ClearAsync(CancellationToken.None);
            pages.Clear();
            await mediator.Send(new LoadService(new ServiceDto { Id = 4, Name = "s4" }));
            Assert.Equal((4, 0), (payments.CurrentServiceId, payments.PaymentMethod));
            Assert.True(await mediator.Send(new LoadPaymentMethodSelectionIfNeeded()));
            Assert.Equal(["/blazor/MultiplyServices/ChoosePaymentMethod", "/blazor/MultiplyServices/ChoosePaymentMethod"], pages);
        }
        finally
        {
            await app.DisposeAsync();
            CertificateStoreCollection.Clear(certificates);
        }
    }
}
