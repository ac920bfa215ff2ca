/*
 * Renders a customer's orders as a virtualized list of product components, followed by a footer
 * that summarizes order and product counts and the total, paid and due amounts. On initialization
 * it reads display flags from the orders in Input.Value and subscribes to Input, so that a change
 * of its Value triggers a re-render. BuildRenderTree builds the list and the footer by hand. Each
 * summary line goes through AddSummaryRow, which wraps its markup in a region so its inner
 * sequence numbers stay local. Labels come from the Translate component by numeric uid, each with
 * a built-in default text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel;

using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using BaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MiddlewarePages.Models;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.CommonExtentions.Format;

#pragma warning disable CS8618

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Orders
{
    public class OrdersInputComponent : BaseComponent 
    {
        /// <summary>
        /// Added as a bare attribute to every element rendered here so that the component's scoped
        /// style rules apply to them.
        /// </summary>
        private const string CssScope = "b-lpfam7uy73";

        [Inject]
        public global::Interfaces.Languages.ILanguageContext LanguageContext { get; set; }

        [Inject]
        public IAppUIManager UIManager { get; set; }

        [Parameter]
        public OrdersInput Input { get; set; }

        /// <summary>
        /// Set in OnInitialized; when true the products-count row is left out, while the
        /// orders-count row is always drawn.
        /// </summary>
        public bool HideTotalOrdersCount { get; set; } = false;

        public bool HideTotalSum { get; set; } = false;

        public bool HideTotalPaidSum { get; set; } = false;

        public bool UseRadioButtonToSelect { get; protected set; } = false;
        public string HeaderMessage { get; protected set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (Input != null)
            {
                Subscribe(Input, OnSourceUpdated);

                // Each flag becomes true if at least one order has it set; a null Value or an
                // empty list leaves it false. The flags are computed only here, so a later change
                // to Value re-renders the page without recomputing them.
                UseRadioButtonToSelect = Input.Value?.Any(o => o.UseRadioButtonToSelect) == true;

                HideTotalOrdersCount = Input.Value?.Any(o => o.HideTotalOrdersCount) == true;

                HideTotalSum = Input.Value?.Any(o => o.HideTotalSum) == true;

                HideTotalPaidSum = Input.Value?.Any(o => o.HidePaidAmount) == true;
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        private void OnSourceUpdated(INotifyPropertyChanged source, PropertyChangedEventArgs args)
        {
            // Only a change of Value re-renders; other property notifications from Input are
            // ignored.
            if (args.PropertyName == nameof(BaseInput.Value))
            {
                NotifyStateChanged();
            }
        }

        protected string TryTranslate(string uid)
        {
            // The uid serves as both the key and the fallback, so a key without a translation is
            // shown as itself.
            return LanguageContext.Translate(uid, uid);
        }

        protected string TranslateTag(int uid, string defaultValue = null)
        {
            return LanguageContext.Translate(uid, "Tag", defaultValue);
        }

        private async Task StartKeyboardAsync(BaseInput input)
        {
            await UIManager.ShowKeyboard(input);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered without an Input, which lets the summary rows below read Input's
            // totals without a null check.
            if (Input == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-container");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "order-products-container");
            builder.AddAttribute(5, CssScope);
            // Virtualize renders only the rows in view; its Items parameter takes an ICollection,
            // which Input.Value, a BindingList, implements.
            builder.OpenComponent<Virtualize<OrderProductsViewModel>>(6);
            builder.AddComponentParameter(7, "Items", Input.Value);
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment<OrderProductsViewModel>)(order => productBuilder =>
            {
                productBuilder.OpenComponent<ProductComponent>(9);
                productBuilder.AddComponentParameter(10, "Data", order);
                productBuilder.AddComponentParameter(11, "Input", Input);
                productBuilder.AddComponentParameter(12, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
                // Keying each ProductComponent by its order keeps the same component instance
                // bound to the same order when the list changes or scrolls.
                productBuilder.SetKey(order);
                productBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "footer-container");
            builder.AddAttribute(16, CssScope);
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "grid-container");
            builder.AddAttribute(19, CssScope);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "grid-col");
            builder.AddAttribute(22, CssScope);
            // Sequence starts are spaced apart (23, 34, 49, 65, 76) so that each call's region
            // gets its own slot between the element sequence numbers around it.
            AddSummaryRow(builder, 23, "d-flex mb-2", 1976, "Замовлень:", "ms-2 highlight", Input.TotalOrdersCount);
            if (!HideTotalOrdersCount)
            {
                AddSummaryRow(builder, 34, "d-flex mb-2", 1977, "Товарів:", "ms-2", Input.TotalProductsCount);
            }
            builder.CloseElement();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "grid-col center-col");
            builder.AddAttribute(48, CssScope);
            if (!HideTotalSum)
            {
                // Totals are formatted through ToMoneyString with the C2 format string before they
                // reach the value span.
                AddSummaryRow(builder, 49, null, 1978, "Загальна сума:", "ms-2", ToStringHelper.ToMoneyString(Input.TotalSum, "C2"));
            }
            builder.CloseElement();

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "grid-col center-col");
            builder.AddAttribute(62, CssScope);
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, CssScope);
            if (!HideTotalPaidSum)
            {
                AddSummaryRow(builder, 65, "d-flex mb-2", 1979, "Сплачена сума:", "ms-2", ToStringHelper.ToMoneyString(Input.TotalPaidSum, "C2"));
            }
            // The amount still due is always shown; no setting hides it.
            AddSummaryRow(builder, 76, "d-flex mb-2", 1980, "Сума до сплати:", "ms-2", ToStringHelper.ToMoneyString(Input.TotalSumToPay, "C2"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void AddSummaryRow(RenderTreeBuilder builder, int sequence, string rowClass, int uid, string defaultValue, string valueClass, object value)
        {
            // The region restarts sequence numbering, so the 0 to 10 used below never clash with
            // the caller's numbers, and a skipped row drops out of the diff as one unit.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // A null rowClass leaves the row div without a class, as happens for the total-sum
            // row.
            if (rowClass != null)
            {
                builder.AddAttribute(1, "class", rowClass);
            }
            builder.AddAttribute(2, CssScope);
            builder.OpenComponent<Translate>(3);
            builder.AddComponentParameter(4, "Uid", uid);
            builder.AddComponentParameter(5, "DefaultValue", defaultValue);
            builder.CloseComponent();
            // The newline puts whitespace between the label and the value so they don't run
            // together in the browser.
            builder.AddMarkupContent(6, "\n");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", valueClass);
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
