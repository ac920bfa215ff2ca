/*
 * Renders one payable order as a Blazor component whose markup is built by hand in
 * BuildRenderTree. The output is a header with the order name, an optional paid amount, the total
 * and a selection box, followed by one row per product. The order's view model arrives as Data and
 * is watched for property changes, so any change to it re-renders the component. Choosing the
 * order goes through SelectToPay, which in radio-button mode first clears IsSelected on every
 * order in Input.Value. Editable quantity and cost fields open the on-screen keyboard through
 * UIManager when clicked, and each value they report through ContentChanged is written straight
 * back into the product view model.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.MoneyInput;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using BaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MiddlewarePages.Models;
using Galdelin.Kiosk.App.BlazorApp.Converters;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.CommonExtentions.Format;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.Enums;
using System.Linq;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Orders
{
    /// <summary>
    /// Renders nothing at all while Data is null, so a parent may place it before the order is
    /// available.
    /// </summary>
    public class ProductComponent: BaseComponent
    {
        /// <summary>
        /// Scope attribute put on every element this component emits so that its isolated
        /// stylesheet rules match; the separator markup near the end repeats the same value inline,
        /// so both must change together.
        /// </summary>
        private const string CssScope = "b-3dasssj1hx";

        [Inject]
        public ILanguageContext LanguageContext { get; set; }

        [Inject]
        public IAppUIManager UIManager { get; set; }

        /// <summary>
        /// The order shown; this component mutates its IsSelected flag and its products' Quantity
        /// and Cost in place.
        /// </summary>
        [Parameter]
        public OrderProductsViewModel Data { get; set; }

        /// <summary>
        /// The set of all orders in Input.Value; read only in radio mode, to deselect the other
        /// orders.
        /// </summary>
        [Parameter]
        public OrdersInput Input { get; set; }

        /// <summary>
        /// When true, the check box is styled as a radio button and choosing this order deselects
        /// every other order, making the selection exclusive.
        /// </summary>
        [Parameter]
        public bool UseRadioButtonToSelect { get; set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The subscription is made only if Data is already set here, and OnInitialized runs
            // once per component instance, so a Data instance supplied later is not watched by
            // this call.
            if (Data != null) Subscribe(Data, OnSourceUpdated);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Any property change on Data, whatever its name, leads to a re-render; the event
        /// arguments are ignored.
        /// </summary>
        private void OnSourceUpdated(System.ComponentModel.INotifyPropertyChanged source, System.ComponentModel.PropertyChangedEventArgs args)
        {
            NotifyStateChanged();
        }

        protected string TryTranslate(string uid) => LanguageContext.Translate(uid, uid);
        /// <summary>
        /// Looks up a numeric uid in the "Tag" group, with defaultValue as the fallback text; used
        /// for the Tag parameter of the quantity and cost inputs.
        /// </summary>
        protected string TranslateTag(int uid, string defaultValue = null) => LanguageContext.Translate(uid, "Tag", defaultValue);

        /// <summary>
        /// Wired to OnClick of both the quantity and cost inputs; hands the clicked input to the UI
        /// manager so the on-screen keyboard edits that input.
        /// </summary>
        private async Task StartKeyboardAsync(BaseInput input)
        {
            await UIManager.ShowKeyboard(input);
        }
        /// <summary>
        /// In radio mode every order in Input.Value is cleared first, so after the assignment at
        /// most this order is selected: with three orders and the second selected, choosing the
        /// third leaves only the third true. In check box mode the other orders keep their state.
        /// </summary>
        protected async Task SelectToPay(OrderProductsViewModel orderProduct, bool value)
        {
            if(UseRadioButtonToSelect) Input.Value.Foreach(x => x.IsSelected = false);

            orderProduct.IsSelected = value;
            await StateHasChangedOnUi();
        }

        /// <summary>
        /// Sequence numbers are constants tied to each call site, not to output position, so every
        /// loop iteration reuses 72 to 151. The render diff relies on this, so they must not be
        /// computed or renumbered differently between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Data == null) return;

            builder.OpenElement(0, "div");
            // "not-selected" is added when the order is not chosen and "inactive" when selection
            // is not allowed; both can apply at once.
            builder.AddAttribute(1, "class", CssHelper.Combine("order-container",
                CssHelper.IfFalse(Data.IsSelected, "not-selected", null),
                CssHelper.IfFalse(Data.AllowSelection, "inactive", null)));
            builder.AddAttribute(2, CssScope);

            // Order header
            builder.OpenElement(3, "div");
            // With the paid amount hidden, the header has one block fewer, which col-3-item marks.
            builder.AddAttribute(4, "class", CssHelper.Combine("order-header-container",
                CssHelper.IfTrue(Data.HidePaidAmount, "col-3-item", null)));
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "order-header stack-panel-vertical");
            builder.AddAttribute(8, CssScope);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "order-name-container");
            builder.AddAttribute(11, CssScope);
            // Only the name label is optional; the name itself is always rendered.
            if (!Data.HideNameLabel)
            {
                builder.OpenComponent<Translate>(12);
                builder.AddComponentParameter(13, "CssClass", "order-label bold");
                builder.AddComponentParameter(14, "Uid", 1981);
                builder.AddComponentParameter(15, "DefaultValue", "Замовлення:");
                builder.CloseComponent();
            }
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "order-name");
            builder.AddAttribute(18, CssScope);
            builder.AddContent(19, Data.Name);
            builder.CloseElement();
            builder.CloseElement();

            // The description block is emitted only for non-empty text, so null and "" both leave
            // it out.
            if (!string.IsNullOrEmpty(Data.NameDescription))
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "order-description");
                builder.AddAttribute(22, CssScope);
                builder.AddContent(23, Data.NameDescription);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The paid amount is formatted with the "C2" money format, two decimal places.
            if (!Data.HidePaidAmount)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "order-paid");
                builder.AddAttribute(26, CssScope);
                builder.OpenComponent<Translate>(27);
                builder.AddComponentParameter(28, "Uid", 1982);
                builder.AddComponentParameter(29, "CssClass", "bold");
                builder.AddComponentParameter(30, "DefaultValue", "Оплачено:");
                builder.CloseComponent();
                builder.AddMarkupContent(31, "\n                    ");
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "ms-2");
                builder.AddAttribute(34, CssScope);
                builder.AddContent(35, ToStringHelper.ToMoneyString(Data.PaidAmount, "C2"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "order-sum");
            builder.AddAttribute(38, CssScope);
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, CssScope);
            // HideNameLabel switches the total between two layouts: when false, the translated
            // label comes before the amount; when true, the label is dropped and the translated
            // suffix with uid 3030 follows the amount instead.
            if (!Data.HideNameLabel)
            {
                builder.OpenComponent<Translate>(41);
                builder.AddComponentParameter(42, "Uid", 1983);
                builder.AddComponentParameter(43, "CssClass", "bold");
                builder.AddComponentParameter(44, "DefaultValue", "Сума:");
                builder.CloseComponent();
            }
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "ms-2");
            builder.AddAttribute(47, CssScope);
            builder.AddContent(48, ToStringHelper.ToMoneyString(Data.Cost, "C2"));
            builder.CloseElement();
            if (Data.HideNameLabel)
            {
                builder.OpenComponent<Translate>(49);
                builder.AddComponentParameter(50, "Uid", 3030);
                builder.AddComponentParameter(51, "DefaultValue", ".грн");
                builder.CloseComponent();
            }
            builder.CloseElement();

            // The order-level alert appears only when AmountAlert is non-empty.
            if (!string.IsNullOrEmpty(Data.AmountAlert))
            {
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "amount-alert");
                builder.AddAttribute(54, CssScope);
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, CssScope);
                builder.AddContent(57, Data.AmountAlert);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n\n            ");

            // Data.IsSelected is passed on every render, and this component changes it only
            // through IsCheckedChanged, which routes to SelectToPay for this order.
            builder.OpenComponent<CheckBox>(59);
            builder.AddComponentParameter(60, "IsChecked", Data.IsSelected);
            // When AllowSelection is false, the box is disabled and the outer container is already
            // marked "inactive".
            builder.AddComponentParameter(61, "Disabled", !Data.AllowSelection);
            builder.AddComponentParameter(62, "CssClass", "order-select");
            builder.AddComponentParameter(63, "InnerCssClass", CssHelper.Combine("checkbox-order-product",
                CssHelper.IfTrue(UseRadioButtonToSelect, "checkbox-radio-button", null)));
            builder.AddComponentParameter(64, "IsCheckedChanged",
                EventCallback.Factory.Create<bool>(this, value => SelectToPay(Data, value)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\n\n        ");

            // Products
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "products-container");
            builder.AddAttribute(68, CssScope);
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "products-container");
            builder.AddAttribute(71, CssScope);

            // Each product is paired with its index to choose row classes: with three products,
            // index 1 gets alt-row and index 2 gets last-row. Data.Products must be non-null and
            // exposes Count for the last-row test.
            foreach (var (product, index) in Data.Products.Select((p, i) => (p, i)))
            {
                var isLast = index == Data.Products.Count - 1;

                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "product-row " + (index % 2 == 1 ? "alt-row" : "") + " " + (isLast ? "last-row" : ""));
                builder.AddAttribute(74, CssScope);

                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "product-name");
                builder.AddAttribute(77, CssScope);
                builder.AddContent(78, product.Name);
                builder.CloseElement();

                // With HideQuantity the whole quantity block, label included, is skipped.
                if (!product.HideQuantity)
                {
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", CssHelper.Combine("product-quantity",
                        CssHelper.IfTrue(product.AllowEditQuantity, "editable", null)));
                    builder.AddAttribute(81, CssScope);
                    builder.OpenElement(82, "div");
                    builder.AddAttribute(83, "class", "product-quantity-inner");
                    builder.AddAttribute(84, CssScope);
                    builder.OpenComponent<Translate>(85);
                    builder.AddComponentParameter(86, "Uid", 1984);
                    builder.AddComponentParameter(87, "CssClass", "bold");
                    builder.AddComponentParameter(88, "DefaultValue", "Кількість:");
                    builder.CloseComponent();

                    // An editable quantity gets an input bound to product.Quantity; otherwise the
                    // raw value is shown as plain text.
                    if (product.AllowEditQuantity)
                    {
                        builder.OpenComponent<ExtTextBox>(89);
                        builder.AddComponentParameter(90, "Tag", TranslateTag(1984, "Кількість:"));
                        builder.AddComponentParameter(91, "KeyboardType", KeyboardType.Numeric);
                        builder.AddComponentParameter(92, "HighlightHasError", false);
                        builder.AddComponentParameter(93, "Disabled", !product.AllowEditQuantity);
                        // CompleteMask requires 1 to 7 digits, while ProcessMask also accepts an
                        // empty field during typing; for example, "" passes processing but not
                        // completion, and "12345678" fails both.
                        builder.AddComponentParameter(94, "CompleteMask", "^\\d{1,7}$");
                        builder.AddComponentParameter(95, "DisplayPattern", "");
                        builder.AddComponentParameter(96, "MaxChars", (int?)7);
                        builder.AddComponentParameter(97, "ProcessMask", "^\\d{0,7}$");
                        builder.AddComponentParameter(98, "ContainerClass", "count-input");
                        builder.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
                        // The value is formatted with "D". ContentChanged parses the text with
                        // IntConverters.ToNullable and assigns it to product.Quantity directly, so
                        // the model changes whenever a value is reported, with no separate confirm
                        // step here.
                        builder.AddComponentParameter(100, "Content", IntConverters.ToString(product.Quantity, "D"));
                        builder.AddComponentParameter(101, "ContentChanged",
                            EventCallback.Factory.Create<string>(this, val => product.Quantity = IntConverters.ToNullable(val)));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenElement(102, "span");
                        builder.AddAttribute(103, "class", "ms-2");
                        builder.AddAttribute(104, CssScope);
                        builder.AddContent(105, product.Quantity);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(106, "div");
                // "editable" depends only on CostAsLabel; an AmountTextBox disabled by
                // AllowEditCost still gets the class.
                builder.AddAttribute(107, "class", CssHelper.Combine("cost-block",
                    CssHelper.IfFalse(product.CostAsLabel, "editable", null)));
                builder.AddAttribute(108, CssScope);
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "cost-block-inner");
                builder.AddAttribute(111, CssScope);

                // The cost label is controlled separately from CostAsLabel, so either layout may
                // appear with or without it.
                if (!product.HideCostLabel)
                {
                    builder.OpenElement(112, "div");
                    builder.AddAttribute(113, CssScope);
                    builder.OpenComponent<Translate>(114);
                    builder.AddComponentParameter(115, "Uid", 1985);
                    builder.AddComponentParameter(116, "CssClass", "bold");
                    builder.AddComponentParameter(117, "DefaultValue", "Ціна зі знижкою:");
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Label mode shows the cost as read-only text followed by the same translated
                // suffix as the order total, plus the product's alert when non-empty.
                if (product.CostAsLabel)
                {
                    builder.OpenElement(118, "div");
                    builder.AddAttribute(119, "class", "product-sum");
                    builder.AddAttribute(120, CssScope);
                    builder.OpenElement(121, "div");
                    builder.AddAttribute(122, "class", "product-price");
                    builder.AddAttribute(123, CssScope);
                    builder.OpenElement(124, "span");
                    builder.AddAttribute(125, "class", "ms-2");
                    builder.AddAttribute(126, CssScope);
                    builder.AddContent(127, ToStringHelper.ToMoneyString(product.Cost, "C2"));
                    builder.CloseElement();
                    builder.AddMarkupContent(128, "\n                                            ");
                    builder.OpenComponent<Translate>(129);
                    builder.AddComponentParameter(130, "Uid", 3030);
                    builder.AddComponentParameter(131, "DefaultValue", ".грн");
                    builder.CloseComponent();
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(product.AmountAlert))
                    {
                        builder.OpenElement(132, "span");
                        builder.AddAttribute(133, "class", "amount-alert");
                        builder.AddAttribute(134, CssScope);
                        builder.AddContent(135, product.AmountAlert);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    // Edit mode uses a money input limited by PayMin and PayMax; it is rendered
                    // even when AllowEditCost is false, only disabled.
                    builder.OpenComponent<AmountTextBox>(136);
                    builder.AddComponentParameter(137, "Tag", TranslateTag(3058, "Сума платежу"));
                    builder.AddComponentParameter(138, "KeyboardType", product.KeyboardType);
                    builder.AddComponentParameter(139, "HighlightHasError", false);
                    builder.AddComponentParameter(140, "PayMax", product.PayMax);
                    builder.AddComponentParameter(141, "PayMin", product.PayMin);
                    builder.AddComponentParameter(142, "Disabled", !product.AllowEditCost);
                    builder.AddComponentParameter(143, "ShowCommissionsGrid", product.ShowCommissionsGridOnMoneyInput);
                    // Accepts up to three space-separated groups such as "1 234 567", or up to
                    // seven plain digits, then an optional dot with one or two decimals. For
                    // example, "1 234.50" and "1234.5" match and "12345678" does not. ProcessMask
                    // is the same with empty parts allowed, so partial input such as "12." or ""
                    // passes during typing.
                    builder.AddComponentParameter(144, "CompleteMask", "^(?:\\d{1,3}(?: \\d{3}){0,2}|\\d{1,7})(\\.\\d{1,2})?$");
                    builder.AddComponentParameter(145, "DisplayPattern", "");
                    builder.AddComponentParameter(146, "MaxChars", (int?)10);
                    builder.AddComponentParameter(147, "ProcessMask", "^(?:\\d{0,3}(?: \\d{3}){0,2}|\\d{0,7})(\\.\\d{0,2})?$");
                    builder.AddComponentParameter(148, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
                    // The cost is shown in "C2" form and parsed back with
                    // DecimalConverters.FromStringToNullable, assigned directly to product.Cost on
                    // each reported change.
                    builder.AddComponentParameter(149, "Content", DecimalConverters.ToString(product.Cost, "C2"));
                    builder.AddComponentParameter(150, "ContentChanged",
                        EventCallback.Factory.Create<string>(this, val => product.Cost = DecimalConverters.FromStringToNullable(val)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Separators go only between rows: three products produce two separator lines.
                if (!isLast)
                {
                    builder.AddMarkupContent(151, "<div class=\"separator-line\" b-3dasssj1hx></div>");
                }
            }

            // Closes the two products-container divs and then the outer order-container opened at
            // the top.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
