/*
 * Turns the template dictionaries into TempalteCard items paged three at a time and renders them
 * as cards with paging buttons. OnSelect is passed down to each card. The IBAN flag is decided
 * once, from DisplayDetails, for all cards.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentTemplate;

public partial class PaymentTemplateDisplayer : BaseComponent
{
    [Parameter]
    public IEnumerable<Dictionary<string, string>> PaymentTemplates { get; set; }

    [Parameter]
    public string DisplayDetails { get; set; }

    [Parameter]
    public EventCallback<Dictionary<string, string>> OnSelect { get; set; }

    protected PagingItems<TempalteCard> Tempaltes { get; set; }
    /// <summary>
    /// Null when there are no templates or the paging is not built yet.
    /// </summary>
    public TempalteCard First => Tempaltes?.Items?.FirstOrDefault();

    protected override async Task OnInitializedAsync()
    {
        await FillTempates();
        await base.OnInitializedAsync();
    }

    private async Task FillTempates()
    {
        var list = new List<TempalteCard>();
        if (PaymentTemplates != null)
        {
            // True only when DisplayDetails is longer than 10 characters, and null compares false.
            // A 12-character value marks every card; a null or short value marks none.
            bool isIban = DisplayDetails?.Length > 10;
            list = PaymentTemplates.Select(x => new TempalteCard { Details = x, IsIban = isIban }).ToList();
        }

        // Three cards per page; an empty or null template list still gives an empty paging.
        Tempaltes = new PagingItems<TempalteCard>(list, 3, this);
    }
}


public class TempalteCard
{
    public Dictionary<string, string> Details { get; set; }
    public bool IsIban { get; set; }
}
