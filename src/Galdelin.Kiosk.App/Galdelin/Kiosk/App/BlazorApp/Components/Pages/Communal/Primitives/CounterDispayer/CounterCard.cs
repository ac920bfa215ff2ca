/*
 * Renders one meter as a clickable card, with the markup built by hand on top of BaseButton's
 * click and disabled handling. OnInitializedAsync first derives the displayed number and name from
 * Counter. Each render then draws the readings row and, only when a tariff exists, the payment
 * row. The two CounterIput children write edited values straight back into Counter and report
 * clicks to the parent through OnInputClicked. After the first render, their captured references
 * let the parent call ActivateInput to focus the current-reading field.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.MoneyInput.Counter;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Garvifen.BusinessObjects.CommunalProperties;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.CommonExtentions.Format;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.CounterDispayer;

public class CounterCard : BaseButton
{
    #region parameters
    // Входные параметры
    [Parameter]
    public IInputMediator InputMediator { get; set; }
    [Parameter]
    public Counter Counter { get; set; }

    // Уведомление в родительский объект
    [Parameter]
    public EventCallback<CounterCard> OnInputClicked { get; set; }
    [Parameter]
    public bool IsActive { get; set; } = true;

    #endregion

    #region for render

    /// <summary>
    /// Added to every element so the component's scoped CSS selectors match; the same literal is
    /// repeated inside the markup string in BuildRenderTree and must be kept in sync.
    /// </summary>
    private const string ScopeAttribute = "b-f0kv38m8x1";

    /// <summary>
    /// True when Counter or its Tariff is null, and then the payment row is not rendered.
    /// </summary>
    protected bool IsSlimView => Counter?.Tariff is null;
    /// <summary>
    /// Set only in InitCounterName during initialization, so a later change of the Counter
    /// parameter does not update this value or CounterName.
    /// </summary>
    public string CounterId { get; set; }
    public string CounterName { get; set; }
    /// <summary>
    /// Dereferences Counter, so Counter must be set before the first render.
    /// </summary>
    protected string BackgroundClass => CssHelper.Combine(
        ConverterHelpers.GetBackgroundClass(Counter.CounterType, Counter.Id),
        CssHelper.IfTrue(IsActive, "active"));

    /// <summary>
    /// Assigned by reference capture during rendering, so both input references are null until the
    /// first render; CounterPaySumInput stays null in slim view.
    /// </summary>
    public CounterIput CurrentIndicatorsInput { get; protected set; }
    public CounterIput CounterPaySumInput { get; protected set; }

    #endregion

    #region initialization

    protected override Task OnInitializedAsync()
    {
        InitCounterName();
        return base.OnInitializedAsync();
    }

    /// <summary>
    /// The parent receives the whole card, not the input that was clicked.
    /// </summary>
    protected async Task OnInputClick(BaseInput input)
    {
        await OnInputClicked.SafeInvokeAsync(this);
    }

    /// <summary>
    /// Ids longer than the take count are split: the first part becomes the number and the rest
    /// replaces Counter.Name. For example, id 123456 (not Intercity) gives "№123" and "456", while
    /// id 42 gives "№42" and Counter.Name.
    /// </summary>
    private void InitCounterName()
    {
        var stringId = Counter.Id.ToString();
        // Intercity ids keep 7 leading characters, all others keep 3; an Intercity id of
        // 12345678901 gives "№1234567" and "8901".
        var takeCount = Counter.CounterType == CounterType.Intercity ? 7 : 3;
        var isLongerThanTakeCount = (stringId?.Length > takeCount);

        CounterId = "№" + (isLongerThanTakeCount ? stringId[..takeCount] : stringId);
        CounterName = isLongerThanTakeCount ? stringId[takeCount..] : Counter.Name;
    }

    #endregion

    /// <summary>
    /// A no-op before the first render, because the reference is still null; only the
    /// current-reading input is ever activated.
    /// </summary>
    public async Task ActivateInput()
    {
        CurrentIndicatorsInput?.ActivateInput();
    }

    #region layout

    /// <summary>
    /// Sequence numbers are fixed per call site and must stay unique and constant, so Blazor's diff
    /// can match elements between renders, including those inside conditional blocks.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "counter-card-container");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", CssHelper.Combine("counter-card width-660", BackgroundClass, CssClass));
        builder.AddAttribute(5, "disabled", Disabled);
        // OnClick, Disabled and CssClass come from BaseButton, so the whole card acts as one
        // button.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddAttribute(7, ScopeAttribute);

        RenderIndicatorsRow(builder);

        if (!IsSlimView)
        {
            RenderPaymentRow(builder);
        }

        builder.CloseElement();

        // The arrow is drawn outside the button but inside the container, and only for an active
        // card.
        if (IsActive)
        {
            builder.AddMarkupContent(90, "<div class=\"base-logo-image arrow-right-secondary-2-bold-icon\" b-f0kv38m8x1></div>");
        }

        builder.CloseElement();
    }

    private void RenderIndicatorsRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "counter-row-1");
        builder.AddAttribute(10, ScopeAttribute);

        // Номер и название счётчика
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "id-block truncate");
        builder.AddAttribute(13, ScopeAttribute);
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "counter-id-row");
        builder.AddAttribute(16, ScopeAttribute);
        // Intercity meters get no type icon; the icon class is chosen from the meter type.
        if (Counter.CounterType != CounterType.Intercity)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", ConverterHelpers.GetIconClass(Counter.CounterType, "icon-counter"));
            builder.AddAttribute(19, ScopeAttribute);
            builder.CloseElement();
        }
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, ScopeAttribute);
        builder.AddContent(22, CounterId);
        builder.CloseElement();
        builder.CloseElement();
        // Whitespace between elements is emitted as markup, so inline spacing stays as in the
        // layout.
        builder.AddMarkupContent(23, "\n                ");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, ScopeAttribute);
        builder.AddContent(26, CounterName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n            ");

        // Предыдущие показания
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "prev-value-block value-displayer value-text truncate");
        builder.AddAttribute(30, ScopeAttribute);
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, ScopeAttribute);
        // "F0" shows the readings with no decimal places.
        builder.AddContent(33, ToStringHelper.ToMoneyString(Counter.PreviousIndicators, "F0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n            ");

        // Разница показаний
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "dif-value-block value-text truncate");
        builder.AddAttribute(37, ScopeAttribute);
        builder.OpenElement(38, "span");
        builder.AddAttribute(39, ScopeAttribute);
        builder.AddContent(40, ToStringHelper.ToMoneyString(Counter.DifferenceInIndicators, "F0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n            ");

        // Текущие показания
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "value-block");
        builder.AddAttribute(44, ScopeAttribute);
        // Parameter names are passed as strings, so they must match CounterIput's parameters
        // exactly as spelled, including "DispalyFormat".
        builder.OpenComponent<CounterIput>(45);
        builder.AddComponentParameter(46, "DispalyFormat", "F0");
        builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<BaseInput>(this, OnInputClick));
        builder.AddComponentParameter(48, "InputMediator", InputMediator);
        builder.AddComponentParameter(49, "UseDot", (bool?)false);
        builder.AddComponentParameter(50, "MoneyInput", Counter.CurrentIndicators);
        // Two-way binding: each edit writes into Counter.CurrentIndicators, and the next render
        // passes the new value back in.
        builder.AddComponentParameter(51, "MoneyInputChanged",
            EventCallback.Factory.Create<decimal>(this, value => { Counter.CurrentIndicators = value; }));
        builder.AddComponentReferenceCapture(52, value => CurrentIndicatorsInput = (CounterIput)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderPaymentRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "counter-row-2");
        builder.AddAttribute(55, ScopeAttribute);

        // Тариф
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "tarif-txt-block descr-txt truncate-2-lines");
        builder.AddAttribute(58, ScopeAttribute);
        builder.OpenComponent<Translate>(59);
        // The translated text falls back to DefaultValue.
        builder.AddComponentParameter(60, "Uid", -1);
        builder.AddComponentParameter(61, "DefaultValue", "Тариф, грн:");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(62, "\n                ");
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "tarif-value-block value-displayer value-text truncate");
        builder.AddAttribute(65, ScopeAttribute);
        builder.OpenElement(66, "span");
        builder.AddAttribute(67, ScopeAttribute);
        // The tariff is formatted with "C2"; this row is only reached when Tariff is not null.
        builder.AddContent(68, ToStringHelper.ToMoneyString(Counter.Tariff, "C2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(69, "\n                ");

        // Сумма к оплате
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "to-pay-txt-block descr-txt truncate-2-lines");
        builder.AddAttribute(72, ScopeAttribute);
        builder.OpenComponent<Translate>(73);
        builder.AddComponentParameter(74, "Uid", 2670);
        builder.AddComponentParameter(75, "DefaultValue", "До сплати:");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(76, "\n                ");
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "to-pay-value-block");
        builder.AddAttribute(79, ScopeAttribute);
        builder.OpenComponent<CounterIput>(80);
        // A null PaySum is shown as 0.
        builder.AddComponentParameter(81, "MoneyInput", Counter.PaySum.GetValueOrDefault());
        builder.AddComponentParameter(82, "MoneyInputChanged",
            EventCallback.Factory.Create<decimal>(this, value =>
            {
                // Zero is stored back as null, so entering 0 and leaving the sum empty mean the
                // same thing; null shows as 0 and becomes null again.
                Counter.PaySum = value == decimal.Zero ? null : value;
            }));
        builder.AddComponentParameter(83, "CssClass", "counter-sum");
        // Editing of the sum is locked unless the counter allows it.
        builder.AddComponentParameter(84, "Disabled", !Counter.AllowPaySumEdit);
        builder.AddComponentParameter(85, "OnClick", EventCallback.Factory.Create<BaseInput>(this, OnInputClick));
        builder.AddComponentParameter(86, "InputMediator", InputMediator);
        builder.AddComponentParameter(87, "UseDot", (bool?)true);
        builder.AddComponentParameter(88, "UseСurrency", true);
        // This reference is only set when the payment row has been rendered.
        builder.AddComponentReferenceCapture(89, value => CounterPaySumInput = (CounterIput)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    #endregion
}
