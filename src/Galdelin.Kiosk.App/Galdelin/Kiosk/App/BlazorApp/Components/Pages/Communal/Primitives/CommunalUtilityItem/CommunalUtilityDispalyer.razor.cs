/*
 * Renders one bill row for a utility item as a Blazor render tree. The row holds a selection
 * control, the service name and account number, and either a meter-readings button or an enter-sum
 * hint. It also shows the formatted debt, the pay-amount input and a details button. The row reads
 * and writes the CommunalUtility object passed in by the parent: the checkbox sets UtilityToPay on
 * it and then reports the change through OnSelected. Every navigation click goes through the
 * injected UI manager and passes that same CommunalUtility instance.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.Format;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.CommunalUtilityItem;

public class CommunalUtilityDispalyer
    : BaseComponent
{
    /// <summary>
    /// Added as a valueless attribute on every element so the component's scoped styles match; the
    /// same text is also written literally inside the raw hint-arrow markup, so the two must stay
    /// equal.
    /// </summary>
    private const string CssScope = "b-f8nvyew3z0";

    #region Properties

    [Inject] public IAppUIManager UIManager { get; set; }

    /// <summary>
    /// Nothing renders without it, and the checkbox handler writes UtilityToPay on this very
    /// instance.
    /// </summary>
    [Parameter] public Galdelin.Kiosk.Common.Communal.CommunalUtility CommunalUtility { get; set; }

    /// <summary>
    /// Raised after the checkbox changes, carrying the new selection state and the same utility
    /// instance.
    /// </summary>
    [Parameter] public EventCallback<(bool SelectionChanged, Galdelin.Kiosk.Common.Communal.CommunalUtility Data)> OnSelected { get; set; }

    public bool IsAmountEntered
    {
        get
        {
            // && binds tighter than ||, so this reads IsRest || (PayAmount set and above zero);
            // with IsRest false, a PayAmount of null or 0 gives false and 12.50 gives true.
            return CommunalUtility.IsRest || CommunalUtility.PayAmount is not null && CommunalUtility.PayAmount.Value > 0;
        }
    }

    public bool IsHilighted
    {
        get
        {
            // True only when an amount is required and none counts as entered; it adds the error
            // class to the enter-sum hint.
            return CommunalUtility.PayAmountRequired && !IsAmountEntered;
        }
    }

    #endregion

    #region Layout

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no utility the component renders nothing, which also keeps the getters used below
        // from reading a null CommunalUtility.
        if (CommunalUtility is null)
        {
            return;
        }

        var utility = CommunalUtility;

        // Sequence numbers are fixed per call site so Blazor's diff can match nodes across
        // renders; they must stay unique and constant, never computed.
        builder.OpenElement(0, "div");
        // The active class follows UtilityToPay, so it flips when the checkbox handler changes the
        // flag and the row re-renders.
        builder.AddAttribute(1, "class", CssHelper.Combine("communal-utility-container", CssHelper.IfTrue(utility.UtilityToPay, "active", null)));
        builder.AddAttribute(2, CssScope);

        // When NeedEnterSum is false the row shows a button that opens the enter-amount page in
        // place of a checkbox; only when it is true does the checkbox appear, disabled unless
        // SelectionAllowed.
        if (!utility.NeedEnterSum)
        {
            builder.OpenComponent<CheckBoxEnterSumButton>(3);
            builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, EnterPayAmounntClick));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<GreenCheckbox>(5);
            builder.AddComponentParameter(6, "CssClass", "checkbox-communal");
            builder.AddComponentParameter(7, "IsChecked", utility.UtilityToPay);
            builder.AddComponentParameter(8, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, OnSelectedChanged));
            builder.AddComponentParameter(9, "Disabled", !utility.SelectionAllowed);
            builder.CloseComponent();
        }

        // service name and account number
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "service-description-container");
        builder.AddAttribute(12, CssScope);

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "service-name-row");
        builder.AddAttribute(15, CssScope);
        // The icon element is emitted only for a ServiceType other than None.
        if (utility.ServiceType != ServiceTypeIcon.None)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", CssHelper.Combine("icon-type", ConverterHelpers.GetIconClass(utility.ServiceType, false, null, null)));
            builder.AddAttribute(18, CssScope);
            builder.CloseElement();
        }
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "service-name");
        builder.AddAttribute(21, CssScope);
        builder.AddContent(22, utility.ServiceName);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(23, "\n            ");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "service-details-row");
        builder.AddAttribute(26, CssScope);
        builder.OpenComponent<Translate>(27);
        builder.AddComponentParameter(28, "Uid", 2686);
        builder.AddComponentParameter(29, "DefaultValue", "№ О/р:");
        builder.CloseComponent();
        builder.AddMarkupContent(30, "\n                ");
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "bold truncate");
        builder.AddAttribute(33, CssScope);
        builder.AddContent(34, utility.PersonalAccountNumber);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(35, "\n\n        ");

        // counters or enter sum hint
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "counter-btn-container");
        builder.AddAttribute(38, CssScope);
        // Counters take priority: if there are any, the counter button shows and the enter-sum
        // hint never does, even with no amount entered.
        if (utility.Counters.HasItems())
        {
            builder.OpenComponent<MainButton>(39);
            builder.AddComponentParameter(40, "CssClass", "btn-base btn-accent-border counter-icon-small-btn");
            builder.AddComponentParameter(41, "OnClickAction", EventCallback.Factory.Create(this, CounterEditClick));
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Translate>(43);
                content.AddComponentParameter(44, "Uid", 2693);
                content.AddComponentParameter(45, "DefaultValue", "Лічильник");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else if (utility.PayAmountRequired && !IsAmountEntered || !IsAmountEntered)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", CssHelper.Combine("stack-panel-horizontal segoe-print enter-sum-label", CssHelper.IfTrue(IsHilighted, "error", null)));
            builder.AddAttribute(48, CssScope);
            builder.OpenComponent<Translate>(49);
            builder.AddComponentParameter(50, "CssClass", "enter-sum-text");
            builder.AddComponentParameter(51, "Uid", 2672);
            builder.AddComponentParameter(52, "DefaultValue", "ВВЕДІТЬ СУМУ ДО СПЛАТИ");
            builder.CloseComponent();
            // The scope attribute is written literally in this raw markup, so it must match
            // CssScope.
            builder.AddMarkupContent(53, "\n                    <div class=\"arrow-down-bold-img\" b-f8nvyew3z0></div>");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(54, "\n\n        ");

        // debt
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "debt-sum-container");
        builder.AddAttribute(57, CssScope);
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "debt-dispalyer truncate");
        builder.AddAttribute(60, CssScope);
        builder.AddContent(61, ToStringHelper.ToMoneyString(utility.Debt, "C2"));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(62, "\n\n        ");

        // pay amount
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "pay-sum-container");
        builder.AddAttribute(65, CssScope);
        builder.OpenComponent<UserMoneyInputButton>(66);
        // The input is enabled only when IsFixedPrice is true, and its click opens the same
        // enter-amount page as the button at the row start.
        builder.AddComponentParameter(67, "Disabled", !utility.IsFixedPrice);
        builder.AddComponentParameter(68, "UserMoneyInput", utility.PayAmount);
        builder.AddComponentParameter(69, "IsRest", utility.IsRest);
        builder.AddComponentParameter(70, "EnterSumRequired", utility.PayAmountRequired);
        builder.AddComponentParameter(71, "OnClickAction", EventCallback.Factory.Create(this, EnterPayAmounntClick));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(72, "\n\n        ");

        // details
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "util-detail-container");
        builder.AddAttribute(75, CssScope);
        builder.OpenComponent<MainButton>(76);
        builder.AddComponentParameter(77, "CssClass", "btn-base btn-communal-details btn-communal-details-image");
        // The lambda reads CommunalUtility when clicked, not when rendered.
        builder.AddComponentParameter(78, "OnClickAction", EventCallback.Factory.Create(this, () => UIManager.LoadCommunalDetailsPage(CommunalUtility)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets UtilityToPay on the shared object first, queues a re-render, then awaits the parent
    /// callback, so the parent receives the already updated object; with no subscriber only the
    /// local change happens.
    /// </summary>
    protected async Task OnSelectedChanged(bool selected)
    {
        CommunalUtility.UtilityToPay = selected;
        InvokeOnUiAsync(StateHasChanged);
        if (OnSelected.HasDelegate is true)
        {
            await OnSelected.InvokeAsync((selected, CommunalUtility));
        }
    }


    /// <summary>
    /// Both navigation handlers hand the current CommunalUtility to the UI manager and await its
    /// task.
    /// </summary>
    async Task EnterPayAmounntClick()
    {
        await UIManager.LoadCommunalEnterAmountPage(CommunalUtility);
    }

    private async Task CounterEditClick()
    {
        await UIManager.LoadCounterEditPage(CommunalUtility);
    }
    #endregion
}
