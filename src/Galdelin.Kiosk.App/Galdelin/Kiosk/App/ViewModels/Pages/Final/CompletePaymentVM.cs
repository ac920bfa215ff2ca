/*
 * Backs the completion page: it lists the ids of the client's payments, shows one payment's
 * receipt converted from XML to HTML, and prints all available receipts. On creation it preselects
 * the first payment that has a non-empty receipt. OnPaymentSelected updates both the shown receipt
 * and SelectedPayment.
 */
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Converters;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Final;

[PublicAPI]
[Timeoutable(240)]
public class CompletePaymentVM : ReactiveVM
{
    private readonly IClienveldeNixsContext _paymentsContext;
    private readonly IXmlToHtmlConverter _xmlToHtmlConverter;
    private readonly IPaymentsReceiver _paymentsReceiver;

    public CompletePaymentVM(IClienveldeNixsContext paymentsContext,
        IXmlToHtmlConverter xmlToHtmlConverter,
        IPaymentsReceiver paymentsReceiver)
    {
        _paymentsContext = paymentsContext;
        _xmlToHtmlConverter = xmlToHtmlConverter;
        _paymentsReceiver = paymentsReceiver;
    }

    public string? Check
    {
        get => Get<string>();
        set => Set(value);
    }

    public IEnumerable<long> Payments
    {
        get => Get<IEnumerable<long>>();
        set => Set(value);
    }

    public long SelectedPayment
    {
        get => Get<long>();
        set => Set(value);
    }

    public override async Task OnCreatedAsync()
    {
        Payments = _paymentsContext.ClienveldeNixs.Select(o => o.PaymentId);

        // If no payment has a receipt, nothing is preselected and Check stays unset.
        var checkPaymentId = _paymentsContext.ClienveldeNixs.FirstOrDefault(o => !string.IsNullOrEmpty(o.Receipt?.Receipt))?.PaymentId;
        if (checkPaymentId != null)
            OnPaymentSelected(checkPaymentId.Value);

        await base.OnCreatedAsync();
    }

    public void OnPaymentSelected(long paymentId)
    {
        var payment = _paymentsContext.ClienveldeNixs.FirstOrDefault(o => o.PaymentId == paymentId);
        var receipt = payment?.Receipt?.Receipt;
        // An unknown id or an empty receipt sets Check to null, while SelectedPayment still takes
        // the requested id.
        Check = !string.IsNullOrEmpty(receipt) ? _xmlToHtmlConverter.Convert(receipt, isReceipt:true) : null;
        SelectedPayment = paymentId;
    }

    public async Task OnPrintCheck()
    {
        // Collects every non-empty receipt in payment order and prints them in one call. With no
        // receipts, the receiver is not called.
        var checks = _paymentsContext.ClienveldeNixs.Where(x => !string.IsNullOrEmpty(x.Receipt?.Receipt)).Select(x => x.Receipt?.Receipt).ToList();
        if (checks.Any())
            await _paymentsReceiver.PrintChecksAsync(checks, ModelDisposedToken);
    }
}
