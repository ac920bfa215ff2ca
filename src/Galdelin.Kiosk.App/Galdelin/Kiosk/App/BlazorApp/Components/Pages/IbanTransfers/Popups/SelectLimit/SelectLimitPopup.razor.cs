/*
 * Shows a popup where the customer picks one of two transfer limits, one with verification and one
 * without, or closes it with a close button. Each choice button logs the choice. It then either
 * runs the callback the model supplies for that choice or, when none is set, records the choice on
 * the current client payment and starts requisites validation. The render tree is built by hand
 * with a shared helper that adds translated text, so sequence numbers are fixed per position and
 * leave gaps for what the helper emits.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.SelectLimit;

/// <summary>
///  Модель вікна для вибору ліміту (с верифікацією або без)
/// </summary>
public class SelectLimitPopup : PopupBase<SelectLimitModel>
{
    /// <summary>
    /// Added as a bare attribute to each element this component renders, so its scoped styles match
    /// them.
    /// </summary>
    private const string CssScope = "b-978wzn2b2s";

    [Inject] public IClienveldeNixsContext ClienveldeNixsContext { get; set; } = default!;

    [Inject] public IRequisitesValidator RequisitesValidator { get; set; } = default!;

    /// <summary>
    /// Null when the context has no current payment; SelectLimit then skips both variable changes
    /// but still starts validation.
    /// </summary>
    protected IClienveldeNix? ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    /// <summary>
    ///  Кнопка без верифікації
    /// </summary>
    private async Task WithoutVerificationClickAsync()
    {
        Logger.LogInformation("Вибрано ліміт без верифікації.");

        // A model callback takes over completely: when it is set, SelectLimit is not called, so
        // limit_type is not written and validation is not started here.
        if (Model.WithoutVerification.HasDelegate)
            await  Model.WithoutVerification.SafeInvokeAsync();
        else
            SelectLimit("without_verification");

    }

    /// <summary>
    /// Кнопка с верифікацією
    /// </summary>
    private async Task WithVerificationClickAsync()
    {
        Logger.LogInformation("Вибрано ліміт з верифікацією.");

        if (Model.WithVerification.HasDelegate)
            await  Model.WithVerification.SafeInvokeAsync();
        else
            SelectLimit("with_verification");

    }

    /// <summary>
    /// Writes limit_type as a screen variable and removes need_choose_limits, and only after both
    /// changes starts validation.
    /// </summary>
    private void SelectLimit(string limitType)
    {
        ClienveldeNix?.Variables.Update("limit_type", limitType, VariableType.screen);
        ClienveldeNix?.Variables.Remove("need_choose_limits");
        RequisitesValidator.BeginValidate();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
        builder.AddAttribute(2, CssScope);

        // Заголовок
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "header-block");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "h1");
        builder.AddAttribute(7, "class", "header-txt");
        builder.AddAttribute(8, CssScope);
        AddTranslate(builder, 9, 3136, "Сума переказу?");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(12, "\n\n    ");

        // Кнопки вибору ліміту
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "buttons-block");
        builder.AddAttribute(15, CssScope);

        builder.OpenComponent<MainButton>(16);
        builder.AddComponentParameter(17, "CssClass", "btn-base btn-page-size btn-accent-border select-limit-btn");
        builder.AddComponentParameter(18, "OnClickAction", EventCallback.Factory.Create(this, WithoutVerificationClickAsync));
        // ChildContent is a render fragment with its own builder, so the helper's numbers 20 to 22
        // inside it stay apart from the outer 23.
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(content => AddTranslate(content, 20, 3137, "до 5 000 грн")));
        builder.CloseComponent();

        builder.AddMarkupContent(23, "\n        ");

        builder.OpenComponent<GreenBorderButton>(24);
        builder.AddComponentParameter(25, "CssClass", "select-limit-btn");
        builder.AddComponentParameter(26, "OnClickAction", EventCallback.Factory.Create(this, WithVerificationClickAsync));
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(content => AddTranslate(content, 28, 3138, "до 29 999 грн дія")));
        builder.CloseComponent();

        builder.CloseElement();

        builder.AddMarkupContent(31, "\n\n    ");

        // Кнопка закриття
        builder.OpenComponent<ClosePopupButton>(32);
        builder.AddComponentParameter(33, "CssClass", "message-box-close-btn");
        builder.AddComponentParameter(34, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Emits a Translate component over three consecutive sequence numbers: a call with 9 takes 9,
    /// 10 and 11, which is why the next outer frame starts at 12.
    /// </summary>
    private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
    {
        builder.OpenComponent<Translate>(sequence);
        builder.AddComponentParameter(sequence + 1, "Uid", uid);
        builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
        builder.CloseComponent();
    }
}
