/*
 * Shows a customer's orders and their products and lets the customer choose which orders to pay
 * before moving on to payment. InitializeAsync reads the orders_products JSON variable from the
 * current client payment and maps it to view models. It then sets the display flags and the
 * default selection, and stores the result in SourceList. The customer's selections and amount
 * edits change that list in place, which triggers re-renders. The totals and CanNext read the list
 * again on every render, so the Next button's state stays in step with the selection.
 */
using System.ComponentModel;
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.MoneyInput;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MiddlewarePages.Models;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.Format;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Processing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Enums;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.App.BlazorApp.Converters;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MiddlewarePages.OrdersProductsList;

[Layout(typeof(ServicePageHederlessLayout))]
[Route("/MiddlewarePages/OrdersProductsList")]
public partial class OrdersProductsListPage : PageBase
{
    #region PageProperties

    [Inject]
    public ILogger<OrdersProductsListPage> Logger { get; set; }

    [Inject]
    public IMapper Mapper { get; set; }

    [Inject]
    private IClienveldeNixFactory ClienveldeNixFactory { get; set; }

    [Inject]
    private IPayCommandService PayCommandService { get; set; }

    /// <summary>
    /// Amount still due for the selected orders. For example, selected orders costing 300 and 200
    /// with 100 and 0 already paid give 500 - 100 = 400; it is null when SourceList is null.
    /// </summary>
    public decimal? TotalSumToPay => TotalSum - TotalPaidSum;

    /// <summary>
    /// Recomputed on every access from the selected orders only, so it changes as soon as a
    /// selection changes; null when SourceList is null.
    /// </summary>
    public decimal? TotalSum => SourceList?.Where(o => o.IsSelected).Sum(x => x.Cost);

    public decimal? TotalPaidSum => SourceList?.Where(o => o.IsSelected).Sum(x => x.PaidAmount);

    /// <summary>
    /// Sums product quantities over the selected orders, counting a product with no Quantity as 1.
    /// For example, products with quantities 2 and null count as 3.
    /// </summary>
    public decimal? TotalProductsCount => SourceList?.Where(o => o.IsSelected).Sum(x => x.Products.Sum(p => p.Quantity ?? 1));

    public decimal? TotalOrdersCount => SourceList?.Count(o => o.IsSelected);

    /// <summary>
    /// Set in InitializeAsync if any order asks for it; in RenderTotals it controls the
    /// products-count line, not the orders-count line.
    /// </summary>
    public bool HideTotalOrdersCount { get; set; }

    public bool HideTotalSum { get; set; }

    public bool HideTotalPaidSum { get; set; }

    /// <summary>
    /// True when any order asks for single-choice selection and the page is not being skipped;
    /// SelectToPay and the default selection rules both depend on it.
    /// </summary>
    public bool UseRadioButtonToSelect { get; protected set; }

    public string HeaderMessage { get; protected set; }

    #endregion

    /// <summary>
    /// The footer's Next button is disabled whenever CanNext fails, and this is re-evaluated on
    /// each render of the footer.
    /// </summary>
    protected override bool IsNextButtonDisabled => !CanNext();

    private BindingList<OrderProductsViewModel> _sourceList = new BindingList<OrderProductsViewModel>();

    /// <summary>
    /// The setter compares references, so assigning the same list does not re-render. Changes to
    /// the items themselves are picked up through the ListChanged subscription made in
    /// InitializeAsync.
    /// </summary>
    public BindingList<OrderProductsViewModel> SourceList
    {
        get => _sourceList;
        set
        {
            if (_sourceList == value) return;
            _sourceList = value;
            StateHasChangedOnUi();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await InitializeAsync();
    }

    /// <summary>
    /// Builds the page state from the current client payment. If orders_products is absent, it
    /// returns early, leaving SourceList empty so Next stays disabled.
    /// </summary>
    private async Task InitializeAsync(CancellationToken token = default)
    {
        // When the parent service itself carries orders_products, the context is switched to that
        // parent service before any variable is read from ClienveldeNix below.
        if (ClienveldeNixsContext.CurrentItem.ParentService != null
            && ClienveldeNixsContext.CurrentItem.ParentService.HasVariable("orders_products"))
        {
            ClienveldeNixsContext.ReplaceChildervicesWithParentService(
                ClienveldeNixsContext.CurrentItem.ParentService);
        }

        HeaderMessage = ClienveldeNix.GetValueFor<string>("display_data_override");

        if (!ClienveldeNix.TryGetVariable("orders_products", out string ordersProducts)) return;

        // A JSON body of null deserializes to null, so it falls back to an empty list rather than
        // failing later.
        List<OrderProducts> sourceItems =
            JsonConvert.DeserializeObject<List<OrderProducts>>(ordersProducts) ??
            new List<OrderProducts>();

        var orderViewModels = Mapper.Map<List<OrderProducts>, List<OrderProductsViewModel>>(sourceItems);

        // The page is skipped when every order prohibits editing, or when every order asks to skip
        // this page; a single order without the flag keeps the page.
        bool skipOrdersProducts =
            sourceItems?.All(o => o.ProhibitEditingOnMultipleServicesPage) == true ||
            sourceItems?.All(o => o.SkipOrdersProducts) == true;

        UseRadioButtonToSelect = sourceItems.Any(o => o.UseRadioButtonToSelect) && !skipOrdersProducts;
        HideTotalOrdersCount = sourceItems?.Any(o => o.HideTotalOrdersCount) == true;
        HideTotalSum = sourceItems?.Any(o => o.HideTotalSum) == true;
        HideTotalPaidSum = sourceItems?.Any(o => o.HidePaidAmount) == true;

        // The default selection is applied only when ContainsChangedOrdersProducts is absent; when
        // it is present, the selections carried in the JSON are kept as they are.
        if (!ClienveldeNixsContext.GlobalVariables.HasVariable("ContainsChangedOrdersProducts"))
        {
            orderViewModels.ForEach(o =>
            {
                // Orders with negative cost start unselected because CanNext rejects any selection
                // that contains one. In radio mode every order starts unselected so that exactly
                // one can be chosen below.
                if (UseRadioButtonToSelect || o.Cost < 0)
                    o.IsSelected = false;
            });

            if (UseRadioButtonToSelect)
            {
                // In radio mode the first order that allows selection becomes the default choice;
                // if none allows selection, nothing is selected and Next stays disabled.
                OrderProductsViewModel initialSelectedOrder = orderViewModels
                    .FirstOrDefault(x => x.AllowSelection);

                if (initialSelectedOrder != null)
                    initialSelectedOrder.IsSelected = true;
            }
        }

        // Removed after the check so that the "keep existing selections" behaviour applies only to
        // this one visit.
        ClienveldeNixsContext.GlobalVariables.RemoveVariable("ContainsChangedOrdersProducts");

        SourceList = new BindingList<OrderProductsViewModel>(orderViewModels);

        // BindingList raises ListChanged for adds and removes, and for item property changes when
        // the item type raises PropertyChanged. Each event re-renders the page so the totals and
        // the Next state refresh.
        SourceList.ListChanged += SourceListOnListChanged;
        // Unsubscribes when the page is disposed, so the list does not keep calling back into a
        // dead component.
        PageDisposedToken.Register(() => { SourceList.ListChanged -= SourceListOnListChanged; });

        // Invoked once by hand to force the first render with the newly built list.
        SourceListOnListChanged(null, null);

        // Moves straight on to the next step and then drops this page from history, so Back from
        // the next page does not land here again.
        if (skipOrdersProducts)
        {
            Logger.LogInformation($"Пропускаємо сторінку {UIManager.CurrentPageStr}, так як всі сервіси із ProhibitEditingOnMultipleServicesPage = true.");

            await OnNext();
            UIManager.RemovePageFromHistory("MiddlewarePages/OrdersProductsList");
        }
    }

    private void SourceListOnListChanged(object sender, ListChangedEventArgs e)
    {
        StateHasChangedOnUi();
    }

    /// <summary>
    /// In radio mode every order is cleared first, so choosing B after A leaves only B selected.
    /// Unchecking the current choice in radio mode leaves nothing selected and disables Next.
    /// </summary>
    protected async Task SelectToPay(OrderProductsViewModel orderProduct, bool value)
    {
        if (UseRadioButtonToSelect)
        {
            SourceList
                .Foreach(x => x.IsSelected = false);
        }

        orderProduct.IsSelected = value;
        await StateHasChangedOnUi();
    }

    /// <summary>
    /// Next requires at least one selected order, no selected order with negative cost, and a
    /// selected total within the current item's PayMaxCategoryLimit. For example, selected costs
    /// 100 and -20 fail; selected costs 100 and 50 pass only if the limit is at least 150. If
    /// TotalSum is null, the comparison is false.
    /// </summary>
    protected bool CanNext()
    {
        if (SourceList.Any(o => o.IsSelected))
        {
            bool containsProductWithNegativeCost = SourceList
                .Any(x => x.IsSelected && x.Cost < 0);

            return !containsProductWithNegativeCost &&
                   TotalSum <= ClienveldeNixsContext.CurrentItem.PayMaxCategoryLimit;
        }

        return false;
    }

    /// <summary>
    /// Coming back from the utilities counter list without either utilities variable set, the page
    /// loads the payment receive page instead of stepping back in history.
    /// </summary>
    public async Task OnBack()
    {
        if (UIManager.PreviousPageStr.EndsWith("Utilities/CounterList") &&
            !ClienveldeNix.HasVariable("utilities_input_xml") &&
            !ClienveldeNix.HasVariable(typeof(List<Garvifen.BusinessObjects.Utilities.Utility>).FullName))
        {
            await UIManager.LoadPaymentReceivePageAsync();
            return;
        }
            

        UIManager.NavigateBack();
    }

    private async Task StartKeyboardAsync(BaseInput args)
    {
        await UIManager.ShowKeyboard(args);
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match elements between
    /// renders. Each loop item is wrapped in a region so its child sequences start over without
    /// clashing with the outer ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Projects the footer buttons into the layout's footer section instead of rendering them
        // inline with the page body.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageHederlessLayout.FooterButtonsSection);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderFooterButtons);
        builder.CloseComponent();

        builder.OpenElement(3, "div");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "content-container");

        // The header is shown only when display_data_override supplied a non-empty text.
        if (!string.IsNullOrEmpty(HeaderMessage))
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "green-header-txt truncate");
            builder.OpenElement(8, "h1");
            builder.AddContent(9, HeaderMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "order-products-container");
        foreach (OrderProductsViewModel order in SourceList ?? new BindingList<OrderProductsViewModel>())
        {
            builder.OpenRegion(12);
            RenderOrder(builder, order);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenRegion(13);
        RenderTotals(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the footer buttons. The Next button reads IsNextButtonDisabled each time the footer
    /// renders, so a selection change that re-renders the page also enables or disables it.
    /// </summary>
    private void RenderFooterButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BackButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
        builder.CloseComponent();

        builder.OpenComponent<HomeButton>(2);
        builder.CloseComponent();

        builder.OpenComponent<OfferButton>(3);
        builder.CloseComponent();

        builder.OpenComponent<NextButton>(4);
        builder.AddComponentParameter(5, "Disabled", IsNextButtonDisabled);
        builder.AddComponentParameter(6, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one order card: a header with name, paid amount and sum, a selection checkbox, and
    /// then its product rows. The not-selected and inactive classes reflect IsSelected and
    /// AllowSelection.
    /// </summary>
    private void RenderOrder(RenderTreeBuilder builder, OrderProductsViewModel order)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssHelper.Combine("order-container",
            CssHelper.IfFalse(order.IsSelected, "not-selected"),
            CssHelper.IfFalse(order.AllowSelection, "inactive")));

        builder.OpenElement(2, "div");
        // Hiding the paid amount leaves three header columns, which col-3-item marks for the
        // layout.
        builder.AddAttribute(3, "class", CssHelper.Combine("order-header-container",
            CssHelper.IfTrue(order.HidePaidAmount, "col-3-item")));

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "order-header stack-panel-vertical");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "order-name-container");
        // HideNameLabel hides both the order and sum labels; in that case the currency suffix is
        // appended after the cost below instead.
        if (!order.HideNameLabel)
            AddTranslate(builder, 8, 1981, "Замовлення:", "order-label bold");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "order-name");
        builder.AddContent(11, order.Name);
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(order.NameDescription))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "order-description");
            builder.AddContent(14, order.NameDescription);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!order.HidePaidAmount)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "order-paid");
            AddTranslate(builder, 17, 1982, "Оплачено:", "bold");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "ms-2");
            builder.AddContent(20, ToStringHelper.ToMoneyString(order.PaidAmount, "C2"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "order-sum");
        builder.OpenElement(23, "div");
        if (!order.HideNameLabel)
            AddTranslate(builder, 24, 1983, "Сума:", "bold");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "ms-2");
        builder.AddContent(27, ToStringHelper.ToMoneyString(order.Cost, "C2"));
        builder.CloseElement();
        if (order.HideNameLabel)
            AddTranslate(builder, 28, 3030, ".грн");
        builder.CloseElement();

        if (!string.IsNullOrEmpty(order.AmountAlert))
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "amount-alert");
            builder.OpenElement(31, "span");
            builder.AddContent(32, order.AmountAlert);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The checkbox is disabled for orders that do not allow selection. Its change is routed
        // through SelectToPay so radio mode can clear other selections first.
        builder.OpenComponent<CheckBox>(33);
        builder.AddComponentParameter(34, "IsChecked", order.IsSelected);
        builder.AddComponentParameter(35, "Disabled", !order.AllowSelection);
        builder.AddComponentParameter(36, "CssClass", "order-select");
        builder.AddComponentParameter(37, "InnerCssClass", CssHelper.Combine("checkbox-order-product",
            CssHelper.IfTrue(UseRadioButtonToSelect, "checkbox-radio-button")));
        builder.AddComponentParameter(38, "IsCheckedChanged",
            EventCallback.Factory.Create<bool>(this, value => SelectToPay(order, value)));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "products-container");
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "products-container");
        // Pairs each product with its position so RenderProduct can mark alternating and last
        // rows.
        foreach (var (product, index) in order.Products.Select((p, i) => (p, i)))
        {
            builder.OpenRegion(43);
            RenderProduct(builder, order, product, index);
            builder.CloseRegion();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one product row. The row classes come from the index: with four products, index 3
    /// gives "product-row alt-row last-row" and index 0 gives "product-row" followed by blank
    /// parts.
    /// </summary>
    private void RenderProduct(RenderTreeBuilder builder, OrderProductsViewModel order, Product product, int index)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "product-row " + (index % 2 == 1 ? "alt-row" : "") + " " +
                                         (index == order.Products.Count - 1 ? "last-row" : ""));

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "product-name");
        builder.AddContent(4, product.Name);
        builder.CloseElement();

        if (!product.HideQuantity)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "product-quantity");
            builder.AddMarkupContent(7, "<span></span>");
            AddTranslate(builder, 8, 1984, "Кількість:", "bold");
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "ms-2");
            builder.AddContent(11, product.Quantity);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!product.HideCostLabel)
        {
            builder.OpenElement(12, "div");
            AddTranslate(builder, 13, 1985, "Ціна зі знижкою:", "bold");
            builder.CloseElement();
        }

        // CostAsLabel shows the cost read-only. Otherwise an editable amount input is rendered
        // whose changes are written back to product.Cost.
        if (product.CostAsLabel)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "product-sum");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "product-price");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "ms-2");
            builder.AddContent(20, ToStringHelper.ToMoneyString(product.Cost, "C2"));
            builder.CloseElement();
            AddTranslate(builder, 21, 3030, ".грн");
            builder.CloseElement();

            if (!string.IsNullOrEmpty(product.AmountAlert))
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "amount-alert");
                builder.AddContent(24, product.AmountAlert);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<AmountTextBox>(25);
            builder.AddComponentParameter(26, "Tag", TranslateTag(3058, "Сума платежу"));
            builder.AddComponentParameter(27, "KeyboardType", product.KeyboardType);
            builder.AddComponentParameter(28, "HighlightHasError", false);
            builder.AddComponentParameter(29, "PayMax", product.PayMax);
            builder.AddComponentParameter(30, "PayMin", product.PayMin);
            builder.AddComponentParameter(31, "ShowCommissionsGrid", product.ShowCommissionsGridOnMoneyInput);
            // Accepts either up to 7 plain digits or up to three space-separated groups such as "1
            // 250 000", with at most two decimals. For example, "1 250.5" matches.
            builder.AddComponentParameter(32, "CompleteMask", @"^(?:\d{1,3}(?: \d{3}){0,2}|\d{1,7})(\.\d{1,2})?$");
            builder.AddComponentParameter(33, "DisplayPattern", "");
            builder.AddComponentParameter(34, "MaxChars", (int?)10);
            // Same shape as CompleteMask but every part may be empty, so partial input such as
            // "12." or an empty field is allowed while typing.
            builder.AddComponentParameter(35, "ProcessMask", @"^(?:\d{0,3}(?: \d{3}){0,2}|\d{0,7})(\.\d{0,2})?$");
            builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
            builder.AddComponentParameter(37, "Content", DecimalConverters.ToString(product.Cost, "C2"));
            // The typed text is parsed back into a nullable decimal and stored on the product;
            // nothing else is recalculated here.
            builder.AddComponentParameter(38, "ContentChanged", EventCallback.Factory.Create<string>(this,
                (string val) => { product.Cost = DecimalConverters.FromStringToNullable(val); }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the totals footer from the computed properties, so it reflects the selection at the
    /// moment of rendering. The orders count is always shown; the products count, total sum and
    /// paid sum each depend on their Hide flag.
    /// </summary>
    private void RenderTotals(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "footer-container");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "grid-container");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "grid-col");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex mb-2");
        AddTranslate(builder, 8, 1976, "Замовлень:");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "ms-2 highlight");
        builder.AddContent(11, TotalOrdersCount);
        builder.CloseElement();
        builder.CloseElement();
        if (!HideTotalOrdersCount)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "d-flex mb-2");
            AddTranslate(builder, 14, 1977, "Товарів:");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "ms-2");
            builder.AddContent(17, TotalProductsCount);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "grid-col center-col");
        if (!HideTotalSum)
        {
            builder.OpenElement(20, "div");
            AddTranslate(builder, 21, 1978, "Загальна сума:");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "ms-2");
            builder.AddContent(24, ToStringHelper.ToMoneyString(TotalSum, "C2"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "grid-col center-col");
        builder.OpenElement(27, "div");
        if (!HideTotalPaidSum)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "d-flex mb-2");
            AddTranslate(builder, 30, 1979, "Сплачена сума:");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "ms-2");
            builder.AddContent(33, ToStringHelper.ToMoneyString(TotalPaidSum, "C2"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "d-flex mb-2");
        AddTranslate(builder, 36, 1980, "Сума до сплати:");
        builder.OpenElement(37, "span");
        builder.AddAttribute(38, "class", "ms-2");
        builder.AddContent(39, ToStringHelper.ToMoneyString(TotalSumToPay, "C2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a Translate component inside its own region so its fixed sequences 0–3 cannot clash
    /// with the caller's numbering. CssClass is passed only when given, so Translate otherwise
    /// keeps its own default.
    /// </summary>
    private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue, string cssClass = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Translate>(0);
        if (cssClass != null)
            builder.AddComponentParameter(1, "CssClass", cssClass);
        builder.AddComponentParameter(2, "Uid", uid);
        builder.AddComponentParameter(3, "DefaultValue", defaultValue);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
