/*
 * Shows a pop-up asking whether the customer wants to pay without commission and pointing them to
 * the banks section. It has a button to go there, a button to pay with commission anyway, and a
 * close button. Each button is wired through EventCallback to a private handler that closes the
 * dialog through UIManager and runs the matching callback on the model. Banks and Ok close first
 * and then invoke their callback. Close invokes OnClose first and then either loads the default
 * page or closes the dialog, depending on ReturnToDefaultPage. The markup is built by hand in
 * BuildRenderTree.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.CashToCardWithCommissionWarn;

public class CashToCardWithCommissionWarnMessageBox : PopupBase<CashToCardWithCommissionWarnModel>
{
    /// <summary>
    /// Added as a valueless attribute to every element, including those inside the raw markup
    /// strings, so that the component's scoped CSS rules match them; an element without it gets
    /// none of those styles.
    /// </summary>
    private const string CssScope = "b-rfmfjjpg16";

    private async Task Banks()
    {
        // The dialog is closed before OnBanks runs, so whatever the callback does happens with
        // this pop-up already dismissed; Ok keeps the same order.
        UIManager.CloseDialogWindow(Model, true);
        await Model.OnBanks.SafeInvokeAsync();
    }

    private async Task Ok()
    {
        UIManager.CloseDialogWindow(Model, true);
        await Model.OnOk.SafeInvokeAsync();
    }

    private async Task Close()
    {
        // Unlike Banks and Ok, the callback runs while the pop-up is still open, and only
        // afterwards is the pop-up closed or replaced by the default page; this is the same
        // sequence as OnClose in PopupBase.
        await Model.OnClose.SafeInvokeAsync();
        
        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.CloseDialogWindow(Model, true);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are constants so the renderer can match nodes between renders; when
        // editing, keep them unique and increasing within this method, since reusing one makes the
        // diff pair up the wrong elements.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "h1");
        builder.AddAttribute(4, "class", "title");
        builder.AddAttribute(5, CssScope);
        builder.OpenComponent<Translate>(6);
        builder.AddComponentParameter(7, "Uid", 3162);
        builder.AddComponentParameter(8, "DefaultValue", "БАЖАЄТЕ СПЛАТИТИ БЕЗ КОМІСІЇ?");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n\n    ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "bubble bubble-top");
        builder.AddAttribute(12, CssScope);
        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "bubble-text");
        builder.AddAttribute(15, CssScope);
        builder.OpenComponent<Translate>(16);
        builder.AddComponentParameter(17, "Uid", 3163);
        builder.AddComponentParameter(18, "DefaultValue", "ЗНАЙДІТЬ СВІЙ БАНК У РОЗДІЛІ «БАНКИ ТА ФІН. ПОСЛУГИ»");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n\n    ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "buttons-row");
        builder.AddAttribute(22, CssScope);

        builder.OpenComponent<GreenSolidButton>(23);
        builder.AddComponentParameter(24, "CssClass", "btn-banks");
        builder.AddComponentParameter(25, "OnClickAction", EventCallback.Factory.Create(this, Banks));
        // ChildContent is a RenderFragment whose own builder continues the same sequence
        // numbering; the icon span is raw markup, so it gets CssScope through string interpolation
        // rather than AddAttribute.
        builder.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(27, $"<span class=\"banks-icon\" {CssScope}></span>\n            ");
            content.OpenComponent<Translate>(28);
            content.AddComponentParameter(29, "Uid", 3164);
            content.AddComponentParameter(30, "DefaultValue", "БАНКИ ТА ФІН.ПОСЛУГИ");
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(31, "\n        ");

        builder.OpenComponent<GreenBorderButton>(32);
        builder.AddComponentParameter(33, "CssClass", "btn-pay-with-commission");
        builder.AddComponentParameter(34, "OnClickAction", EventCallback.Factory.Create(this, Ok));
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(36);
            content.AddComponentParameter(37, "Uid", 3165);
            content.AddComponentParameter(38, "DefaultValue", "СПЛАТИТИ З КОМІСІЄЮ");
            content.CloseComponent();
            content.AddMarkupContent(39, $"\n            <span class=\"arrow-right-icon\" {CssScope}></span>");
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n\n    ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "bubble bubble-bottom");
        builder.AddAttribute(43, CssScope);
        builder.OpenElement(44, "p");
        builder.AddAttribute(45, "class", "bubble-text");
        builder.AddAttribute(46, CssScope);
        builder.OpenComponent<Translate>(47);
        builder.AddComponentParameter(48, "Uid", 3166);
        builder.AddComponentParameter(49, "DefaultValue", "Якщо Вашого банку немає — продовжуйте оплату тут (за стандартним тарифом)");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\n\n    ");

        builder.OpenComponent<ClosePopupButton>(51);
        builder.AddComponentParameter(52, "CssClass", "message-box-close-btn");
        builder.AddComponentParameter(53, "OnClickAction", EventCallback.Factory.Create(this, Close));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
