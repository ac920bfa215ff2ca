/*
 * Shows one payment receipt at a time as HTML and, when the first page holds more than one
 * payment, a paged row of numbered buttons to choose between them. OnInitializedAsync wraps the
 * payments in ReceiptData, pages them eight at a time and selects the first one that has receipt
 * text. SetActiveReceipt converts that payment's XML receipt with the injected converter and falls
 * back to escaped plain text. The paging handlers resize the page before moving and select again
 * afterwards.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Commands;
using Galdelin.Kiosk.Controls.Converters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text.RegularExpressions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Receipt;

public partial class ReceiptDisplayer : BaseComponent
{
    /// <summary>
    /// Page size for the receipt buttons; the paging handlers switch between this value and one
    /// less.
    /// </summary>
    private const int ItemsOnPage = 8;

    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    [Inject]
    public IXmlToHtmlConverter XmlToHtmlConverter { get; set; }

    [Parameter]
    public BindingList<Galdelin.Kiosk.Common.Interfaces.ClientService.IClienveldeNix> Payments { get; set; }

    /// <summary>
    /// A non-null Payments parameter replaces the context list for every lookup in this component.
    /// </summary>
    protected BindingList<Galdelin.Kiosk.Common.Interfaces.ClientService.IClienveldeNix> ClienveldeNixs => Payments ?? ClienveldeNixsContext.ClienveldeNixs;

    protected long ActivePayId { get; set; }

    protected string Receipt { get; set; }
    protected bool UseReceiptSelector { get; set; }

    protected PagingItems<ReceiptData> Receipts { get; set; }

    protected Task SetActiveReceipt(long payId)
    {
        try
        {
            // Choosing the payment that is already active does nothing, so SetFirst does not
            // convert the same receipt again after paging.
            if (ActivePayId != payId)
            {
                ActivePayId = payId;
                var payment = ClienveldeNixs.FirstOrDefault(o => o.PaymentId == payId);

                // A payment with no receipt text still becomes active, but Receipt keeps its
                // previous HTML.
                if (!string.IsNullOrEmpty(payment?.Receipt?.Receipt))
                {
                    this.Receipt = ConvertReceipt(payment.Receipt.Receipt);
                }

                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error setting active receipt: {ex.Message}");
        }

        return Task.CompletedTask;
    }

    private string ConvertReceipt(string xml)
    {
        try
        {
            return XmlToHtmlConverter.Convert(xml, true);
        }
        catch (Exception e)
        {
            // Runs when conversion throws. It strips anything shaped like a tag, then escapes &
            // before < so the &lt; it inserts is not turned into &amp;lt;. Line breaks become
            // <br/> inside a div with a fixed font size.
            var result = Regex.Replace(xml, "<[^>]+>", string.Empty)
                              .Replace("&", "&amp;")
                              .Replace("<", "&lt;");

            return $"<div style=\"font-size: 13px\">{result.Trim().Replace("\r\n", "<br/>").Replace("\n", "<br/>")}</div>";
        }
    }

    protected override Task OnInitializedAsync()
    {
        FillReceipts();

        // Decided once, from the items of the first page, so a single payment shows only the
        // receipt.
        UseReceiptSelector = Receipts.Items.Count > 1;

        SetFirst();

        return base.OnInitializedAsync();
    }

    private void SetFirst()
    {
        // Payments without receipt text are skipped; if no payment on the page has any, the active
        // receipt stays as it is.
        ReceiptData? firstWithReceipt = Receipts.Items.FirstOrDefault(x => !string.IsNullOrEmpty(x.ClienveldeNix.Receipt?.Receipt));

        if (firstWithReceipt != null)
        {
            SetActiveReceipt(firstWithReceipt.PayId);
        }
    }

    private Task FillReceipts()
    {
        List<ReceiptData> withReceipts = new List<ReceiptData>();
        // Ids run from 1 over all payments in list order and become the button labels, so the
        // numbering continues across pages.
        int i = 0;
        foreach (var clienveldeNix in ClienveldeNixs)
        {
            i++;
            withReceipts.Add(new ReceiptData
            {
                Id = i,
                ClienveldeNix = clienveldeNix
            });
        }

        Receipts = new PagingItems<ReceiptData>(withReceipts, ItemsOnPage, this);
        return Task.CompletedTask;
    }

    protected async Task OnNext()
    {
        // Before moving forward, the page size becomes 7 if CanNext reports a further page and 8
        // otherwise; it is set before NextCommand runs.
        Receipts.ItemsOnPage = Receipts.CanNext ? ItemsOnPage - 1 : ItemsOnPage;

        await Receipts.NextCommand.Execute.InvokeAsync(this);

        SetFirst();
        StateHasChanged();
    }

    protected async Task OnPrevious()
    {
        // On page 1 the size goes back to 8, on any other page to 7, before PreviousCommand runs.
        Receipts.ItemsOnPage = Receipts.CurrentPage == 1 ? ItemsOnPage : ItemsOnPage - 1;

        await Receipts.PreviousCommand.Execute.InvokeAsync(this);

        SetFirst();
        StateHasChanged();
    }
}

public class ReceiptData
{
    public int Id { get; set; }

    /// <summary>
    /// 0 when no payment is attached.
    /// </summary>
    public long PayId => ClienveldeNix?.PaymentId ?? 0;

    public IClienveldeNix ClienveldeNix { get; set; }
}
