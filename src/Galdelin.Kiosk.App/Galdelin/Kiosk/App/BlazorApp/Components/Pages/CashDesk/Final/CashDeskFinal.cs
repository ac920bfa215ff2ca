/*
 * Renders the closing card of the cash payment flow as a hand-built Blazor render tree: a logo,
 * then an icon and two translated lines chosen by the IsSuccess and IsCancelled flags, then a
 * button that runs HomeCommand. Each visible text goes through the Translate component via
 * AddText, with a numeric Uid and a Ukrainian fallback text. Icons are emitted as raw markup by
 * AddIcon.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Controls.Commands;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CashDesk.Final;

public class CashDeskFinal : BaseComponent
{
    /// <summary>
    /// Added as a valueless attribute to every element and markup fragment here, so style rules
    /// keyed to it match this component's output.
    /// </summary>
    private const string CssScope = "b-avkzcgreob";
    private const string ImagesPath = "/static/media/Images/CashDesk/";

    [Parameter] 
    public bool IsSuccess { get; set; }

    [Parameter] 
    public bool IsCancelled { get; set; }

    [Parameter] 
    public IButtonCommand? HomeCommand { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cash-desk-final");
        builder.AddAttribute(2, CssScope);
        builder.AddMarkupContent(3,
            $"<div class=\"cash-desk-final-logo\" {CssScope}><img src=\"{ImagesPath}quavotra-logo-small.svg\" alt {CssScope}></div>\n    ");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "cash-desk-final-card");
        builder.AddAttribute(6, CssScope);

        // IsSuccess is checked first, so it wins when both flags are true. The generic error
        // layout appears only when neither flag is set.
        if (IsSuccess)
        {
            AddIcon(builder, 7, "success", "quavotra-success.svg");
            // AddText reserves four sequence numbers, so this call uses 8 to 11, the spacer uses
            // 12, and the next text starts at 13. Each branch keeps its own block (7–16, 17–26,
            // 27–36), so diffing never matches frames across branches.
            AddText(builder, 8, 3180, "Гроші успішно зараховано",
                "cash-desk-final-title cash-desk-final-title-success");
            builder.AddMarkupContent(12, "\n            ");
            AddText(builder, 13, 3181, "Отримайте квитанцію на КСО", "cash-desk-final-text");
        }
        else if (IsCancelled)
        {
            AddIcon(builder, 17, "error", "quavotra-error.svg");
            AddText(builder, 18, 3191, "Оплату скасовано",
                "cash-desk-final-title cash-desk-final-title-error");
            builder.AddMarkupContent(22, "\n            ");
            AddText(builder, 23, 3192,
                "Інкасацію і повернення коштів буде проведено за 30хв. Зверніться до працівника магазину.",
                "cash-desk-final-text cash-desk-final-text-error");
        }
        else
        {
            AddIcon(builder, 27, "error", "quavotra-error.svg");
            AddText(builder, 28, 3182, "Вибачте, щось пішло не так",
                "cash-desk-final-title cash-desk-final-title-error");
            builder.AddMarkupContent(32, "\n            ");
            AddText(builder, 33, 3183, "Зверніться, будь ласка, до співробітника магазину",
                "cash-desk-final-text cash-desk-final-text-error");
        }

        builder.OpenComponent<GreenSolidButton>(37);
        builder.AddComponentParameter(38, "CssClass", "cash-desk-final-btn");
        builder.AddComponentParameter(39, "Command", HomeCommand);
        // The child fragment has its own sequence space starting at 41. With a null CssClass,
        // AddText uses only 41 to 43.
        builder.AddAttribute(40, "ChildContent",
            (RenderFragment)(content => AddText(content, 41, 3184, "ГОЛОВНЕ МЕНЮ", null)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private static void AddIcon(RenderTreeBuilder builder, int sequence, string kind, string fileName)
    {
        builder.AddMarkupContent(sequence,
            $"<img class=\"cash-desk-final-icon cash-desk-final-icon-{kind}\" src=\"{ImagesPath}{fileName}\" alt {CssScope}>\n            ");
    }

    /// <summary>
    /// Uses sequence for the component and up to the next three numbers for its parameters, so
    /// callers must leave that gap free.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, int sequence, int uid, string defaultValue, string? cssClass)
    {
        builder.OpenComponent<Translate>(sequence);
        builder.AddComponentParameter(sequence + 1, "Uid", uid);
        builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
        // When cssClass is null, no CssClass parameter is passed at all.
        if (cssClass != null)
        {
            builder.AddComponentParameter(sequence + 3, "CssClass", cssClass);
        }
        builder.CloseComponent();
    }
}
