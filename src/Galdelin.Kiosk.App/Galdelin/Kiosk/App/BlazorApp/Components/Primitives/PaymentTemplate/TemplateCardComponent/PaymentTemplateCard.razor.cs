/*
 * Shows one saved template as a clickable card and hands its field dictionary to OnSelect when
 * pressed.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Controls.Commands;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentTemplate.TemplateCardComponent;

public partial class PaymentTemplateCard : BaseButton
{
    [Parameter]
    public TempalteCard Tempalte { get; set; }

    [Parameter]
    public EventCallback<Dictionary<string, string>> OnSelect { get; set; }

    /// <summary>
    /// Both read through Tempalte, so it must be set before the card renders.
    /// </summary>
    public Dictionary<string, string> Details => Tempalte.Details;
    public bool IsIban => Tempalte.IsIban;

    public async Task OnClick()
    {
        // Without a handler the click does nothing; otherwise the parent receives this card's own
        // dictionary.
        if (OnSelect.HasDelegate)
            await OnSelect.InvokeAsync(Details);
    }
}
