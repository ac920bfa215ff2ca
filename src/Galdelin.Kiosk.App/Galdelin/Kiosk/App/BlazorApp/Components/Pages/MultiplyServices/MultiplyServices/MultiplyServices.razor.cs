/*
 * Renders the payment basket page and drives its flow. On load, a basket still in its default
 * state is sent once to the service list. Otherwise the context's payments are copied into a
 * PagingItems pager that shows ItemsOnPage cards at a time, saved amounts are restored, and amount
 * entry opens for the last payment that has none. Card callbacks change the shared IClienveldeNix
 * objects in place, so removals must update both the pager and ClienveldeNixsContext. Next either
 * starts online requisites validation or moves on to summary or payment, while Back walks payments
 * from the end to find a page to return to.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentCount;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MultiplyServices.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using SettingsConfig;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MultiplyServices.MultiplyServices;

[Layout(typeof(ServicePageLayout))]
[Route("/MultiplyServices/MultiplyServices")]
public class MultiplyServices : PageBase
{
    /// <summary>
    /// Scope attribute added to every element built below so the page's scoped styles match only
    /// this markup. The same value also appears literally inside the raw markup strings, so both
    /// must change together.
    /// </summary>
    private const string CssScope = "b-b6iu8ym1ph";

    [Inject] public required SettingsManager SettingsManager { get; set; }

    /// <summary>
    /// Shortcut to the current settings object; CanAddService reads its UI limit from here.
    /// </summary>
    public Settings Settings => SettingsManager.Settings;

    /// <summary>
    /// Page size handed to the pager in OnInitialized. It is copied at construction, so changing
    /// this field later does not resize an existing pager.
    /// </summary>
    public int ItemsOnPage = 4;

    /// <summary>
    /// Recomputed from ClienveldeNix by the helper on every read; nothing is cached.
    /// </summary>
    public decimal TotalPaySumWithoutCommission => CommunalUtilityHelper.GetPaySumForCommunal(ClienveldeNix);
    /// <summary>
    /// Amount shown on the pay button; see GetTotalSum for how card and non-card totals differ.
    /// </summary>
    public decimal TotalPaySum => GetTotalSum();
    /// <summary>
    /// Recomputed from ClienveldeNix by the helper on every read, like the sum above.
    /// </summary>
    public decimal TotalCommissionSum => CommunalUtilityHelper.GetTotalCommissionSumForCommunal(ClienveldeNix);

    /// <summary>
    /// Дає змогу продовжувати, якщо всі платежі мають суму до сплати
    /// </summary>
    public bool CanPay => ClienveldeNixsContext.ClienveldeNixs.All(cs => cs.UserMoneyInput.HasValue || cs.IsDelivery);

    /// <summary>
    /// Adding is allowed while the basket holds fewer payments than MaxServicesAmount. For example,
    /// with a limit of 5 the add button turns off once the fifth payment is added.
    /// </summary>
    public bool CanAddService => Settings.UISettings.MaxServicesAmount > ClienveldeNixsContext.ClienveldeNixs.Count;

    /// <summary>
    /// Delegated entirely to the context; the page keeps no state of its own for it.
    /// </summary>
    public bool CanBeVerified => ClienveldeNixsContext.CanBeVerified;

    /// <summary>
    /// Counts all items in the pager, not just those on the visible page. It drives the singular or
    /// plural subheader.
    /// </summary>
    public int SelectedCount => PagingPayments.ItemsCount;

    /// <summary>
    /// Also counts every item in the pager and feeds the header's payment counter.
    /// </summary>
    public int PaymentCount => PagingPayments.ItemsCount;

    /// <summary>
    /// True only while the pager holds two or more payments. With a single payment there is no
    /// other to give change to, so every card's change selector is disabled.
    /// </summary>
    public bool IsChangeEnabled { get; set; }

    /// <summary>
    /// Next follows CanPay only; OnNext still checks AllMoneyReceived separately and can refuse to
    /// continue.
    /// </summary>
    protected override bool IsNextButtonDisabled => !CanPay;

    /// <summary>
    /// Assigned in OnInitialized before any render reads it; the null! initializer only satisfies
    /// nullability until then.
    /// </summary>
    public PagingItems<IClienveldeNix> PagingPayments { get; set; } = null!;

    protected override void OnInitialized()
    {
        // The pager starts with an empty list. Payments are added later by InitializeInternal,
        // which runs from OnLoaded.
        PagingPayments = new PagingItems<IClienveldeNix>([], ItemsOnPage, this);

        base.OnInitialized();
    }

    /// <summary>
    /// Runs from OnLoaded when the basket is not freshly redirected. It either skips the page
    /// entirely, or fills the pager, restores saved amounts and opens amount entry for the last
    /// payment that lacks one.
    /// </summary>
    protected void InitializeInternal()
    {
        // The skip flag is removed in OnBackClickAsync when going back from a locked payment,
        // which re-arms the skip for the next forward visit.
        if (ClienveldeNixsContext.ClienveldeNixs.All(x => x.ProhibitEditingOnMultipleServicesPage)
            //перевіряемо, щоб не було зациклення
            && !ClienveldeNixsContext.GlobalVariables.HasVariable("SkipMultiplyServicesPageProceed"))
        {
            Logger.LogInformation($"Пропускаємо сторінку {UIManager.CurrentPage}, так як всі сервіси із ProhibitEditingOnMultipleServicesPage = true.");
            // OnNext runs synchronously and may only show a message, without navigating, if money
            // is not yet received. The flag below is set either way.
            TaskHelper.RunSync(OnNext());

            //додаємо перевірочку, щоб пропуск, відбувся один раз (при першому перходу)
            ClienveldeNixsContext.GlobalVariables.SetValue("SkipMultiplyServicesPageProceed", 1);

            // Returning here leaves the pager empty, so no cards render if navigation did not
            // happen.
            return;
        }

        // Invalid payments are dropped from the context first, so the pager never receives them.
        ClienveldeNixsContext.RemoveInvalidPayments();

        // In the default state nothing is loaded and the pager stays empty.
        if (!ClienveldeNixsContext.IsDefaultState)
        {
            foreach (IClienveldeNix item in ClienveldeNixsContext.ClienveldeNixs)
            {
                // An amount saved in the payment's variables becomes its user input. RefreshState
                // recalculates the sums before UserMoneyCash is set from PaySumWithCommission, so
                // this order must stay.
                if (item.TryGetVariable<decimal>("ClientService.UserMoneyInput", out var value))
                {
                    item.UserMoneyInput = value;
                    item.RefreshState();

                    item.UserMoneyCash = item.PaySumWithCommission;
                }

                // Every payment is added, whether or not it had a saved amount.
                PagingPayments.AllItems.Add(item);
            }

            // Same rule as in OnRemovePaymentClick: change can only be chosen when at least two
            // payments exist.
            IsChangeEnabled = PagingPayments.AllItems.Count > 1;

            // *** "Суму до сплати" *** >>>
            StateHasChanged();

            // Picks the last payment still lacking an amount. For example, with A (amount set), B
            // (none) and C (none), C is chosen; if all have amounts the result is null.
            var last = PagingPayments.AllItems.LastOrDefault(x => !x.UserMoneyInput.HasValue);
            // AutoMoneyInputUsed is written only by the amount page's confirm callback. After a
            // confirmed entry a payment is never prompted automatically again, while a cancel
            // leaves the flag unset and the prompt reopens on the next load.
            if (!last.HasVariable("AutoMoneyInputUsed"))
            {
                // OnEnterPayAmounntClick returns early for null, fixed-price or change-receiving
                // payments, so no page opens for those.
                TaskHelper.RunSync(OnEnterPayAmounntClick(last));
            }

            // <<< "Суму до сплати" ***
        }
    }

    protected override void OnLoaded()
    {
        // A default-state basket is sent once to the service list. The global flag stops this from
        // repeating, so later loads fall through to the else branch.
        if (ClienveldeNixsContext.IsDefaultState && !ClienveldeNixsContext.GlobalVariables.HasVariable("AutoLoadMultiplyServicesShowPage"))
        {
            ClienveldeNixsContext.GlobalVariables.SetValue("AutoLoadMultiplyServicesShowPage", "1");
            UIManager.LoadMultiplyServicesShowPage(true);

            // Dialogs are left open on the redirect path. The else branch closes them after
            // base.OnLoaded if this flag is still set.
            NeedCloseDialogPopupWindows = false;
        }
        else
        {
            // Loading happens before base.OnLoaded, so the pager is already filled when the base
            // class runs.
            InitializeInternal();

            base.OnLoaded();

            if (NeedCloseDialogPopupWindows)
            {
                UIManager.CloseDialogWindow(true);
            }
        }
    }

    /// <summary>
    /// Called by the Next button and by the automatic skip in InitializeInternal.
    /// </summary>
    private async Task OnNext()
    {
        // Blocks the move with an info message until the context reports all money received.
        if (!ClienveldeNixsContext.AllMoneyReceived)
        {
            UIManager.ShowInfoMessageBox(1219, 20);
            return;
        }

        // If any payment is marked for online validation, every payment is marked invalid and the
        // marker is set to false before validation starts. Revalidation therefore covers the whole
        // basket and is not requested again on the next Next.
        if (ClienveldeNixsContext.ClienveldeNixs.Any(cs => cs.HasVariable("ClientService.RequireOnlineValidation", bool.TrueString)))
        {
            ClienveldeNixsContext.ClienveldeNixs.Foreach(cs =>
            {
                cs.IsValid = false;
                cs.Update("ClientService.RequireOnlineValidation", false);
            });
            RequisitesValidator.BeginValidate();
        }
        else
        {
            // With no validation needed, UIManager decides between the summary page and the
            // payment receiving page.
            UIManager.LoadSummaryOrReceivePaymentPage();
        }
    }

    /// <summary>
    /// Back walks payments from the end of the context until one yields a page to return to.
    /// Payments with no entry page are removed along the way, and a basket emptied this way ends on
    /// the default page.
    /// </summary>
    private async Task OnBackClickAsync()
    {
        //NOTE: for eläkevakuutus
        if (ClienveldeNixsContext.ClienveldeNixs.Any(x => x.PaymentSource.HasFlag(PaymentSource.External)))
        {
            UIManager.NavigateBack();
            return;
        }

        // An empty or default-state basket goes straight to the default page.
        if (ClienveldeNixsContext.IsDefaultState || ClienveldeNixsContext.ClienveldeNixs.Count == 0)
        {
            UIManager.LoadDefaultPage();
            return;
        }

        // 110365 
        if (ClienveldeNixsContext.ClienveldeNixs.Count == 1 && !ClienveldeNixsContext.IsMultiService && !ClienveldeNixsContext.LastItem!.IsFixedPrice)
        {
            // A single non-fixed-price payment outside multi-service mode loads the validation
            // page; the loop below still runs afterwards.
            UIManager.LoadValidationPage(true);
        }

        // done records that a navigation target was chosen; the loop also ends once the basket is
        // empty.
        var done = false;
        while (!done && ClienveldeNixsContext.ClienveldeNixs.Count > 0)
        {
            // LastItem is read again on each pass because removals below change it.
            var last = ClienveldeNixsContext.LastItem!;

            //NOTE: #65295. якщо не було показано сторінку сумма до сплати, то видаляємо всі баланси і одразу вертаємося на попередню сторінку
            if (last?.ParentService?.HasVariable("communal_template") == true
                || last?.ParentService?.HasVariable("use_parent_service_on_back_process") == true)
            {
                // Template-based or parent-on-back payments are folded back into their parent
                // service, and navigation returns to the previous page without verification.
                // continue re-tests the loop condition, which ends the loop because done is true.
                ClienveldeNixsContext.ReplaceChildervicesWithParentService(ClienveldeNixsContext.CurrentItem!.ParentService!);

                done = true;
                UIManager.GoToPreviousPageSkipVerification();

                continue;
            }

            // Payments locked for editing here are folded back into their parent. Clearing the
            // skip flag lets InitializeInternal skip this page again on the next forward pass.
            if (last!.ProhibitEditingOnMultipleServicesPage)
            {
                ClienveldeNixsContext.ReplaceChildervicesWithParentService(ClienveldeNixsContext.CurrentItem!.ParentService!);

                done = true;

                ClienveldeNixsContext.GlobalVariables.RemoveVariable("SkipMultiplyServicesPageProceed");

                // Goes back to the orders products list only when that was the previous page and
                // changed products were recorded. Otherwise it goes to the start page of this
                // payment's service.
                if (ClienveldeNixsContext.GlobalVariables.HasVariable("ContainsChangedOrdersProducts") &&
                    UIManager.PreviousPageStr.EndsWith("MiddlewarePages/OrdersProductsList"))
                {
                    UIManager.NavigateBack();
                }
                else
                {
                    UIManager.GoToStartServicePageSkipVerification(last);
                }
            }
            else
            {
                // The validation page is looked up for the parent service if there is one,
                // otherwise for the payment itself. With no result, the payment's requisites are
                // marked unvalidated and its own entry page is used instead.
                string? entryPage = ClienveldeNixsContext.GetValidationPage(last.ParentService ?? last, out _);
                if (string.IsNullOrEmpty(entryPage))
                {
                    last.SetRequisitesValidationStatus(false);
                    entryPage = last.EntryPage;
                }

                // With a page found the loop stops and goes back; with none, the payment is
                // removed and the new last one is tried. For example, in a basket of A and B where
                // B has no page, B is removed and A leads back.
                if (!string.IsNullOrEmpty(entryPage))
                {
                    done = true;
                    UIManager.GoToPreviousPageSkipVerification();
                }
                else
                {
                    ClienveldeNixsContext.Remove(last);
                }
            }
        }

        // Reached only when every payment was removed without finding a page.
        if (!done)
        {
            UIManager.LoadDefaultPage();
        }
    }

    private async Task OnAddServiceClick()
    {
        // Opens the service list to add another payment; the button is disabled when CanAddService
        // is false.
        UIManager.LoadMultiplyServicesShowPage(true);
    }

    private async Task OnRestSelected((bool, IClienveldeNix) args)
    {
        // Item1 tells whether the card chose to receive the change, and Item2 is that card's
        // payment.
        if (args.Item1)
        {
            // Every other pager payment loses the change role. Those that had it get their cash
            // and input restored first, so at most one payment holds the change afterwards.
            PagingPayments.AllItems.Where(x => x != args.Item2)
                .Foreach(
                    //NOTE: #130622 delivery
                    x =>
                    {
                        if (x.IsDelivery)
                        {
                            x.RestoreCashAndInputMoney();
                        }
                        x.IsDelivery = false;
                    });

            var last = args.Item2;

            // Item2's IsDelivery is left as the card set it. If false, its amounts are restored;
            // if true, its input and cash are cleared, which CanPay accepts because a change
            // receiver counts as ready.
            if (!last.IsDelivery)
            {
                last.RestoreCashAndInputMoney();
            }
            //NOTE: #130622 delivery
            else if (last.IsDelivery)
            {
                last.UserMoneyInput = null;
                last.UserMoneyCash = null;
            }
        }
        else
        {
            // Deselecting only restores this payment's amounts; IsDelivery is not changed here.
            args.Item2.RestoreCashAndInputMoney();
        }
    }

    /// <summary>
    /// В цьому кейсі підтримуємо лише деякі набори параметрів з усіх можливих. Інколи для коректної роботи треба долаштовувати вхідні данні
    /// </summary>
    private async Task OnEnterPayAmounntClick(IClienveldeNix? clienveldeNix)
    {
        // Fixed-price and change-receiving payments have no amount to enter. A null comes from
        // InitializeInternal when every payment already has one.
        if (clienveldeNix == null || clienveldeNix.IsFixedPriceReal || clienveldeNix.IsDelivery)
        {
            return;
        }

        // Confirm records AutoMoneyInputUsed on the payment and goes back; cancel only goes back.
        // The remaining arguments are passed as they stand, with the payment last.
        UIManager.LoadEnterAmountPage(async () =>
        {
            clienveldeNix.Update("AutoMoneyInputUsed", 1);
            UIManager.NavigateBack();
        }, async () =>
        {
            UIManager.NavigateBack();
        }, null, false, true, false, clienveldeNix);
    }

    private async Task OnRemovePaymentClick(IClienveldeNix clienveldeNix)
    {
        // The pager holds its own list, so the payment is removed from both the context and the
        // pager.
        ClienveldeNixsContext.Remove(clienveldeNix);
        PagingPayments.AllItems.Remove(clienveldeNix);
        IsChangeEnabled = PagingPayments.AllItems.Count > 1;

        // With one payment left there is no other to give change to. If that payment was the
        // change receiver, it reverts to a normal payment with its amount cleared and must be
        // entered again.
        if (!IsChangeEnabled)
        {
            var item = PagingPayments.AllItems.FirstOrDefault();
            if (item != null && item.IsDelivery)
            {
                item.IsDelivery = false;
                item.UserMoneyInput = null;
            }
        }

        // When the pager empties, invalid payments are cleaned from the context as well.
        if (PagingPayments.AllItems.Count == 0)
        {
            ClienveldeNixsContext.RemoveInvalidPayments();
        }
    }

    private decimal GetTotalSum()
    {
        // Card payments sum what the customer entered, or the commission-free sum where nothing
        // was entered, counting negatives as zero. For example, input 100 and a payment with no
        // input, PaySumWithCommission 52 and TotalCommSum 2, gives 100 + 50 = 150.
        int? paymentMethod = ClienveldeNixsContext.PaymentMethod.PayMethodType();

        if (paymentMethod == PaymentMethodTypes.Card.GetId())
        {
            return ClienveldeNixsContext.ClienveldeNixs.Sum(x =>
            {
                decimal paySum = x.UserMoneyInput.HasValue ? x.UserMoneyInput.Value : x.PaySumWithCommission - x.TotalCommSum;

                if (paySum > 0)
                {
                    return paySum;
                }
                return 0;
            });
        }
        else
        {
            // Other methods sum UserMoneyCash; Sum skips null values, so payments without cash
            // count as zero.
            return ClienveldeNixsContext.ClienveldeNixs.Sum(x => x.UserMoneyCash) ?? 0;
        }
    }

    /// <summary>
    /// The page is built directly here. Footer buttons, the header counter, the title and the
    /// subheader go into layout sections, while the body lists the pager's current page of cards
    /// with up and down paging buttons.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            footer.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBackClickAsync));
            footer.CloseComponent();
            footer.AddMarkupContent(5, "\n    ");
            footer.OpenComponent<HomeIconButton>(6);
            footer.CloseComponent();
            footer.AddMarkupContent(7, "\n    ");
            footer.OpenComponent<GreenSolidButton>(8);
            footer.AddComponentParameter(9, "CssClass", "font-size-32 btn-next-big-size-m-l-324");
            // Disabled state is captured at render time, so the Next button updates only when the
            // page re-renders.
            footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
            footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            footer.AddAttribute(12, "ChildContent", (RenderFragment)(payText =>
            {
                payText.OpenComponent<Translate>(13);
                payText.AddComponentParameter(14, "Uid", 2714);
                payText.AddComponentParameter(15, "DefaultValue", "СПЛАТИТИ {0:C} ₴");
                // The pay button's text formats TotalPaySum, which is recomputed on every render.
                payText.AddComponentParameter(16, "FormatParam", TotalPaySum);
                payText.CloseComponent();
            }));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n\n");

        builder.OpenComponent<SectionContent>(18);
        builder.AddComponentParameter(19, "SectionId", ServiceHeader.HeaderServiceLogoSection);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(logo =>
        {
            logo.OpenComponent<PaymentCountDisplayer>(21);
            logo.AddComponentParameter(22, "CssClass", "size-w-100");
            logo.AddComponentParameter(23, "PaymentCount", PaymentCount);
            logo.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(24, "\n\n");

        builder.OpenComponent<SectionContent>(25);
        builder.AddComponentParameter(26, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<Translate>(28);
            header.AddComponentParameter(29, "Uid", 2427);
            header.AddComponentParameter(30, "DefaultValue", "КОШИК ПЛАТЕЖІВ");
            header.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(31, "\n\n");

        builder.OpenComponent<SectionContent>(32);
        builder.AddComponentParameter(33, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(subHeader =>
        {
            // One text is used for exactly one payment and another for every other count,
            // including zero.
            if (SelectedCount == 1)
            {
                subHeader.OpenComponent<Translate>(35);
                subHeader.AddComponentParameter(36, "Uid", -1);
                subHeader.AddComponentParameter(37, "DefaultValue", "{0} платіж у кошику");
                subHeader.AddComponentParameter(38, "FormatParam", SelectedCount);
                subHeader.CloseComponent();
            }
            else
            {
                subHeader.OpenComponent<Translate>(39);
                subHeader.AddComponentParameter(40, "Uid", -1);
                subHeader.AddComponentParameter(41, "DefaultValue", "{0} платежів у кошику");
                subHeader.AddComponentParameter(42, "FormatParam", SelectedCount);
                subHeader.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(43, "\n\n");

        builder.OpenComponent<SectionContent>(44);
        builder.AddComponentParameter(45, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(info =>
        {
            info.OpenComponent<MainButton>(47);
            info.AddComponentParameter(48, "CssClass", "btn-base btn-accent-1 btn-left-image add-service-btn");
            info.AddComponentParameter(49, "OnClickAction", EventCallback.Factory.Create(this, OnAddServiceClick));
            // Disabled once the basket reaches MaxServicesAmount.
            info.AddComponentParameter(50, "Disabled", !CanAddService);
            info.AddAttribute(51, "ChildContent", (RenderFragment)(addText =>
            {
                addText.OpenComponent<Translate>(52);
                addText.AddComponentParameter(53, "Uid", 1217);
                addText.CloseComponent();
            }));
            info.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(54, "\n\n");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "service-page-content-wrapper stack-panel-vertical");
        // Every element gets the scope attribute; the raw markup strings carry it inline.
        builder.AddAttribute(57, CssScope);
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "stack-panel-vertical item-block");
        builder.AddAttribute(60, CssScope);
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, CssScope);
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "services-background");
        builder.AddAttribute(65, CssScope);
        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "background");
        builder.AddAttribute(68, CssScope);

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "stack-panel-horizontal header-selector");
        builder.AddAttribute(71, CssScope);
        builder.OpenComponent<Translate>(72);
        builder.AddComponentParameter(73, "CssClass", "rest-column-text truncate");
        builder.AddComponentParameter(74, "Uid", 2428);
        builder.AddComponentParameter(75, "DefaultValue", "РЕШТА");
        builder.CloseComponent();
        builder.AddMarkupContent(76, "\n                        <div class=\"service-header\" b-b6iu8ym1ph></div>\n                        <div class=\"info-header\" b-b6iu8ym1ph></div>\n                        ");
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "sum-header");
        builder.AddAttribute(79, CssScope);
        builder.OpenComponent<Translate>(80);
        builder.AddComponentParameter(81, "CssClass", "pay-sum-text truncate");
        builder.AddComponentParameter(82, "Uid", -1);
        builder.AddComponentParameter(83, "DefaultValue", "ДО СПЛАТИ(грн):");
        builder.CloseComponent();
        builder.AddMarkupContent(84, "\n                            ");
        builder.OpenComponent<Translate>(85);
        builder.AddComponentParameter(86, "CssClass", "pay-sum-comm-text truncate");
        builder.AddComponentParameter(87, "Uid", -1);
        builder.AddComponentParameter(88, "DefaultValue", "КОМІСІЯ");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(89, "\n                        <div class=\"delete-header base-logo-image trash-icon\" b-b6iu8ym1ph></div>");
        builder.CloseElement();
        builder.AddMarkupContent(90, "\n\n                    ");

        builder.OpenElement(91, "section");
        builder.AddAttribute(92, "class", "items-container");
        builder.AddAttribute(93, CssScope);
        // Only the pager's current page of items is rendered, and each card receives this page's
        // callbacks.
        foreach (IClienveldeNix payment in PagingPayments.Items)
        {
            builder.OpenComponent<ServiceCard>(94);
            builder.AddComponentParameter(95, "ClienveldeNix", payment);
            // RestDisabled mirrors IsChangeEnabled, so a single-payment basket cannot choose a
            // change receiver.
            builder.AddComponentParameter(96, "RestDisabled", !IsChangeEnabled);
            builder.AddComponentParameter(97, "OnSelected", EventCallback.Factory.Create<(bool, IClienveldeNix)>(this, OnRestSelected));
            builder.AddComponentParameter(98, "EnterPayAmounntClick", EventCallback.Factory.Create<IClienveldeNix>(this, OnEnterPayAmounntClick));
            builder.AddComponentParameter(99, "RemovePaymentClick", EventCallback.Factory.Create<IClienveldeNix>(this, OnRemovePaymentClick));
            // Keying by payment keeps each card tied to its payment when removals shift positions,
            // rather than reusing components by index.
            builder.SetKey(payment);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(100, "\n                ");

        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "service-bg-footer");
        builder.AddAttribute(103, CssScope);
        builder.AddMarkupContent(104, "<svg class=\"round\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 102\" fill=\"none\" b-b6iu8ym1ph><path d=\"M20 0 L0 0 C11.0457 0 20 8.95431 20 20 L20 0 Z\" fill=\"var(--background-color, black)\" b-b6iu8ym1ph></path></svg>\n\n                    ");
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "service-footer-btn");
        builder.AddAttribute(107, CssScope);
        builder.OpenComponent<MainButton>(108);
        builder.AddComponentParameter(109, "CssClass", "btn-base paging-communal-button paging-up-communal-button btn-paging-communal-up-image");
        // The paging buttons run the pager's own commands and are disabled when the pager reports
        // no previous page.
        builder.AddComponentParameter(110, "Command", PagingPayments.PreviousCommand);
        builder.AddComponentParameter(111, "Disabled", !PagingPayments.CanPrevious);
        builder.CloseComponent();
        builder.AddMarkupContent(112, "\n                        ");
        builder.OpenComponent<MainButton>(113);
        builder.AddComponentParameter(114, "CssClass", "btn-base paging-communal-button paging-down-communal-button btn-paging-communal-down-image");
        // Same for the next page: this button is disabled when the pager reports no further page.
        builder.AddComponentParameter(115, "Command", PagingPayments.NextCommand);
        builder.AddComponentParameter(116, "Disabled", !PagingPayments.CanNext);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(117, "\n\n                    ");
        builder.AddMarkupContent(118, "<svg class=\"round\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 102\" fill=\"none\" b-b6iu8ym1ph><path d=\"M0 0 L20 0 C8.95431 0 0 8.95431 0 20 L0 0 Z\" fill=\"var(--background-color, black)\" b-b6iu8ym1ph></path></svg>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(119, "\n\n    ");

        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "footer-container");
        builder.AddAttribute(122, CssScope);
        builder.CloseElement();
        builder.CloseElement();
    }
}
