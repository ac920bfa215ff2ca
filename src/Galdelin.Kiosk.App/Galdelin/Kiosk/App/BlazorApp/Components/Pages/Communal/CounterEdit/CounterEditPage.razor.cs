/*
 * Lets a customer edit meter readings for one utility item on a private copy of its counters.
 * Cards are shown two per page beside a shared number pad, and the amount due, commission and
 * total are kept in step with the readings. Initialization clones the counters, wraps them in
 * paged card views and computes the sums, and every change to the visible page's items recomputes
 * them through UpdateSum. After each render, the first card of the shown page receives input focus
 * when the on-screen keyboard is in use. Saving writes the edited counters and the commission-free
 * amount back to the utility item before returning to the items list. The whole page is built in
 * code, with the header, logo, info and footer content sent into layout sections.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MoneyInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.CounterDispayer;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.ProviderMessage;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.ServiceHeaderLogo;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Garvifen.BusinessObjects.CommunalProperties;
using System.Collections.Specialized;
using Utilities.Clone;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CounterEdit
{

    [Route("/Communal/CounterEditPage")]
    [Layout(typeof(ServicePageLayout))]
    public class CounterEditPage : BaseCommunalPage
    {
        /// <summary>
        /// Number of counter cards on one page. PagingItems splits the card views into pages of
        /// this size, so three counters give two pages and the second page holds one card.
        /// </summary>
        protected const int ItemsOnPage = 2;
        /// <summary>
        /// Added as a bare attribute to every element this class creates, so that the page's scoped
        /// style rules, which match on this attribute, also reach markup built in code.
        /// </summary>
        private const string CssScope = "b-tqf8o93w4i";
        /// <summary>
        /// Set whenever a page is shown and cleared only after the first card has actually been
        /// focused, so the attempt repeats on later renders until that card exists.
        /// </summary>
        bool _needFirstInputFocus = true;
        /// <summary>
        /// Payment service of the utility item. When it is null the commission is zero and the
        /// commission rows are hidden.
        /// </summary>
        private IClienveldeNix _clienveldeNix;

        [Inject]
        public IInputMediator InputMediator { get; set; }

        [Inject]
        private IVerificationManager VerificationManager { get; set; }


        /// <summary>
        /// Null when the page was opened with parameters of another type, which is why
        /// initialization reads it with null-conditional access.
        /// </summary>
        protected override CounterEditParams Params => this.PageParamsBase as CounterEditParams;

        /// <summary>
        /// Deep copy of the utility's counters. Readings typed on this page change only this copy
        /// until OnNext hands it back.
        /// </summary>
        protected List<Counter> Counters { get; set; }
        protected decimal CashSum => Debt;

        protected UserMoneyInput InputMoneyInput { get; set; }
        protected decimal Debt { get; set; }
        protected decimal CommissionByPaySum { get; set; }
        protected decimal PaySumWithCommission { get; set; }
        protected bool HasService => UtilityPayment is not null;

        protected override bool IsNextButtonDisabled => base.IsNextButtonDisabled;

        public CounterCard CounterCardRef { get; set; }

        public string HeaderText
        {
            get
            {
                // Falls back to a fixed header when the utility item has none. In both cases the
                // same text serves as the translation key and the default.
                if (string.IsNullOrEmpty(CommunalUtility?.HeaderText))
                {
                    return Translate("Лічильники", "Лічильники");
                }
                return Translate(CommunalUtility.HeaderText, CommunalUtility.HeaderText);
            }
        }

        public bool ShowCommissions { get; set; }

        public PagingItems<CardView> PagingCounters { get; set; }

        /// <summary>
        /// The readings are typed on the page's own number pad, the kiosk's only keyboard.
        /// </summary>
        private bool IsSoftKeyboardUIService => true;

        protected override Task OnInitializedAsync()
        {
            // Because the cards edit this clone, the utility's own counters stay as they were
            // unless OnNext replaces them.
            this.Counters = this.Params?.CommunalUtility?.Counters?.DeepCloneWithReflectionSafe();
            // Each counter gets one CardView. A missing counter list yields an empty pager instead
            // of null, so later code can enumerate it safely.
            this.PagingCounters = new PagingItems<CardView>(this.Counters?.Select(x => new CardView(x)) ?? [], ItemsOnPage, this);
            // The pager's visible collection changes on page flips, and each change recomputes the
            // sums. Dispose removes this handler again.
            this.PagingCounters.Items.CollectionChanged += CountersCollectionChanged;
            _clienveldeNix = this.CommunalUtility.UtilityService;
            ShowCommissions = _clienveldeNix is not null;
            // Computed before the first render, so the summary block already shows the amounts.
            UpdateSum();
            return base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Component references are captured during rendering, so a card's CounterCardRef can
            // only be present after a render. This check therefore runs here and not during
            // initialization.
            if (_needFirstInputFocus)
            {
                CardView? firstCounter = this.PagingCounters?.Items?.FirstOrDefault();

                // Focus is forced only when the soft keyboard UI is active. Otherwise, or while
                // the reference is still missing, the flag stays set and nothing happens.
                if (firstCounter != null && firstCounter?.CounterCardRef != null && IsSoftKeyboardUIService)
                {
                    _needFirstInputFocus = false;
                    // Marking the card active first keeps the highlight on the same card that then
                    // receives input focus. The following StateHasChanged re-renders with the new
                    // IsActive values.
                    await OnInputClick(firstCounter.CounterCardRef);
                    await firstCounter.CounterCardRef.ActivateInput();
                    StateHasChanged();
                }
            }
        }

        protected async Task OnInputClick(CounterCard counter)
        {
            // Walks every page, not just the visible one, so a card on a hidden page loses its
            // highlight too. Cards are matched by their Counter object, not by the component.
            foreach (CardView cardView in this.PagingCounters.AllItems)
            {
                cardView.IsActive = cardView.Counter == counter.Counter;
            }
        }

        public override void Dispose()
        {
            // Detaching the handler stops the pager's collection from calling back into this
            // disposed page.
            this.PagingCounters.Items.CollectionChanged -= CountersCollectionChanged;
            base.Dispose();
        }

        #region commands

        /// <summary>
        /// Counters with a tariff contribute their PaySum values to the sum. If there are none, the
        /// utility's PayAmount is used when positive, and zero otherwise. Example: PaySum values of
        /// 80 and 40 give 120; if the service charges 3 on 120, the total is 123. Debt is copied
        /// from the utility as is, whatever the readings.
        /// </summary>
        private void UpdateSum()
        {
            IEnumerable<CardView> counters = this.PagingCounters.AllItems.Where(x => x.Counter.Tariff.HasValue);
            decimal sum = counters != null && counters.Any() ? counters.Sum(x => x.Counter.PaySum).GetValueOrDefault() : this.CommunalUtility.PayAmount.GetValueOrDefault() > 0 ? this.CommunalUtility.PayAmount.GetValueOrDefault() : decimal.Zero;

            this.CommissionByPaySum = this._clienveldeNix?.CommissionByCashSum(sum) ?? 0;
            this.PaySumWithCommission = sum + this.CommissionByPaySum;
            this.Debt = this.CommunalUtility.Debt;
            StateHasChangedSafe();
        }


        private void CountersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSum();
        }

        private async Task OnEditSumClick()
        {
            await this.UIManager.LoadCommunalEnterAmountPage(this.Params.CommunalUtility);
        }

        private async Task OnBack()
        {
            // Leaves without touching the utility item, so readings typed into the cloned counters
            // are dropped.
            await this.UIManager.LoadCommunallItemsListPage();
        }

        private async Task OnNext()
        {
            // With no counters, nothing is written back and the page only navigates away.
            if (this.Counters.HasItems())
            {
                this.Params.CommunalUtility.Counters = this.Counters;
                // Subtracting the commission again stores the plain sum. For example, 123 minus 3
                // leaves 120, the amount UpdateSum started from.
                this.CommunalUtility.PayAmount = this.PaySumWithCommission - this.CommissionByPaySum;
            }

            await this.UIManager.LoadCommunallItemsListPage();
        }

        private async Task OnNextCounter()
        {
            // Raising the flag before paging makes the next render focus the first card of the
            // newly shown page.
            _needFirstInputFocus = true;
            await this.PagingCounters.NextCommand.Execute.InvokeAsync();
        }

        private async Task OnPreviousCounter()
        {
            _needFirstInputFocus = true;
            await this.PagingCounters.PreviousCommand.Execute.InvokeAsync();
        }

        #endregion

        #region layout

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each SectionContent sends its child content to the layout outlet with the matching
            // SectionId. As a result, the footer buttons, logo, header texts and provider message
            // appear in the layout rather than in this page's body.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildFooterButtons);
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(3);
            builder.AddComponentParameter(4, "SectionId", ServiceHeader.HeaderServiceLogoSection);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(logoBuilder =>
            {
                logoBuilder.OpenComponent<ServiceHeaderLogoDispalyer>(0);
                logoBuilder.AddComponentParameter(1, "ClienveldeNix", UtilityPayment);
                logoBuilder.AddComponentParameter(2, "ServiceTypeIcon", ServiceTypeIcon);
                logoBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(6);
            builder.AddComponentParameter(7, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<Translate>(0);
                headerBuilder.AddComponentParameter(1, "Uid", -1);
                headerBuilder.AddComponentParameter(2, "DefaultValue", HeaderText);
                headerBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(9);
            builder.AddComponentParameter(10, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(subHeaderBuilder => subHeaderBuilder.AddContent(0, ServiceName)));
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(12);
            builder.AddComponentParameter(13, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(infoBuilder =>
            {
                infoBuilder.OpenComponent<ProviderMessageHeaderDispalyer>(0);
                infoBuilder.AddComponentParameter(1, "Message", CommunalUtility.Message);
                infoBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The body is one wrapper holding the sums-and-counters column on the left and the
            // keypad column on the right.
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "service-page-content-wrapper heigth-690");
            builder.AddAttribute(17, CssScope);

            BuildLeftSection(builder);
            BuildRightSection(builder);

            builder.CloseElement();
        }

        private void BuildFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(0);
            builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "stack-panel-horizontal paging-btns");
            builder.AddAttribute(4, CssScope);

            builder.OpenComponent<MainButton>(5);
            builder.AddComponentParameter(6, "CssClass", "btn-base paging-communal-button paging-up-communal-button btn-paging-communal-up-image");
            builder.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnPreviousCounter));
            // The pager's CanPrevious and CanNext disable the paging buttons on the first and last
            // page.
            builder.AddComponentParameter(8, "Disabled", !PagingCounters.CanPrevious);
            builder.CloseComponent();

            builder.OpenComponent<MainButton>(9);
            builder.AddComponentParameter(10, "CssClass", "btn-base paging-communal-button paging-down-communal-button btn-paging-communal-down-image");
            builder.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNextCounter));
            builder.AddComponentParameter(12, "Disabled", !PagingCounters.CanNext);
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenComponent<GreenSolidButton>(13);
            builder.AddComponentParameter(14, "CssClass", "font-size-32 btn-next-big-size communal-save-btn");
            builder.AddComponentParameter(15, "Disabled", IsNextButtonDisabled);
            // Saving uses the same list-page navigation as going back, but only after OnNext has
            // written the clone and amount into the utility item.
            builder.AddComponentParameter(16, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(saveBuilder =>
            {
                saveBuilder.OpenComponent<Translate>(0);
                saveBuilder.AddComponentParameter(1, "Uid", 2682);
                saveBuilder.AddComponentParameter(2, "DefaultValue", "ЗБЕРЕГТИ ЗМІНИ");
                saveBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildLeftSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "service-page-left-section");
            builder.AddAttribute(2, CssScope);

            builder.OpenComponent<PageSumDetailsDispalyer>(3);
            // Sum shows the utility's Debt, CommissionSum shows the commission on the readings'
            // sum, and TotalSum shows that sum plus its commission.
            builder.AddComponentParameter(4, "Sum", Debt);
            builder.AddComponentParameter(5, "SumUid", (int?)2665);
            builder.AddComponentParameter(6, "SumUidDefault", "Борг:");
            builder.AddComponentParameter(7, "CommissionSum", CommissionByPaySum);
            builder.AddComponentParameter(8, "CommissionSumUid", (int?)2666);
            builder.AddComponentParameter(9, "CommissionSumUidDefault", "Комісія:");
            builder.AddComponentParameter(10, "TotalSum", PaySumWithCommission);
            builder.AddComponentParameter(11, "TotalSumUid", (int?)2667);
            builder.AddComponentParameter(12, "TotalSumUidDefault", "До сплати:");
            // Without a payment service the hide-commission class is added; with one, only
            // communal-counter remains.
            builder.AddComponentParameter(13, "CssClass", CssHelper.Combine("communal-counter", CssHelper.IfFalse(ShowCommissions, "hide-commission", null)));
            builder.CloseComponent();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "counters");
            builder.AddAttribute(16, CssScope);

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "stack-panel-horizontal counters-header width-660 truncate");
            builder.AddAttribute(19, CssScope);
            // Outer sequence numbers 20 to 24 differ for each call, so the diff can tell the five
            // column headers apart.
            AddColumnHeader(builder, 20, "column-1", 2699, "ЛІЧИЛЬНИКИ");
            AddColumnHeader(builder, 21, "column-2", 2700, "ПОПЕРЕДНІ");
            AddColumnHeader(builder, 22, "column-3", 2701, "РІЗНИЦЯ");
            AddColumnHeader(builder, 23, "column-4", 2702, "ПОТОЧНІ");
            AddColumnHeader(builder, 24, "column-5", 2703, "од.");
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "stack-panel-vertical counter-list");
            builder.AddAttribute(27, CssScope);
            // Only the cards of the visible page are rendered; the other pages exist only as
            // CardView objects.
            foreach (CardView counter in PagingCounters.Items)
            {
                builder.OpenComponent<CounterCard>(28);
                builder.AddComponentParameter(29, "Counter", counter.Counter);
                builder.AddComponentParameter(30, "IsActive", counter.IsActive);
                builder.AddComponentParameter(31, "OnInputClicked", EventCallback.Factory.Create<CounterCard>(this, OnInputClick));
                // The same injected mediator instance goes to every card and to the number pad, so
                // the cards and the keypad share it.
                builder.AddComponentParameter(32, "InputMediator", InputMediator);
                // Keying by the CardView lets the diff match cards to their views across page
                // flips, instead of reusing one component for a different counter.
                builder.SetKey(counter);
                // Stores the rendered card on its view so that OnAfterRenderAsync can focus it
                // after the render.
                builder.AddComponentReferenceCapture(33, card => counter.CounterCardRef = (CounterCard)card);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();

            // The hint about more counters appears only while a later page exists.
            if (PagingCounters.CanNext)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "stack-panel-horizontal other-counter-block");
                builder.AddAttribute(36, CssScope);
                builder.OpenComponent<Translate>(37);
                builder.AddComponentParameter(38, "CssClass", "other-counter-text segoe-print truncate");
                builder.AddComponentParameter(39, "Uid", 2705);
                builder.AddComponentParameter(40, "DefaultValue", "НАТИСНІТЬ, ЩОБ ПЕРЕГЛЯНУТИ ІНШІ ЛІЧИЛЬНИКИ");
                builder.CloseComponent();
                builder.AddMarkupContent(41, "<div class=\"base-logo-image arrow-down-bold-img\" " + CssScope + "></div>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void BuildRightSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "stack-panel-vertical service-page-right-section width-470");
            builder.AddAttribute(2, CssScope);

            builder.OpenComponent<NumberKeyboard>(3);
            builder.AddComponentParameter(4, "InputMediator", InputMediator);
            builder.CloseComponent();

            builder.OpenComponent<MainButton>(5);
            builder.AddComponentParameter(6, "CssClass", "btn-base btn-page-size btn-accent-1 width-470 ");
            // Opens the manual amount page with the utility item from the parameters, not with the
            // edited counter copy, so unsaved readings are not passed along.
            builder.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnEditSumClick));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(editBuilder =>
            {
                editBuilder.OpenComponent<Translate>(0);
                editBuilder.AddComponentParameter(1, "Uid", 2698);
                editBuilder.AddComponentParameter(2, "DefaultValue", "ЗМІНИТИ СУМУ");
                editBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Opening a region gives the Translate frames their own sequence space. Each call can then
        /// reuse 0 to 3 while the caller passes a distinct outer number.
        /// </summary>
        private static void AddColumnHeader(RenderTreeBuilder builder, int sequence, string cssClass, int uid, string defaultValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Translate>(0);
            builder.AddComponentParameter(1, "CssClass", cssClass);
            builder.AddComponentParameter(2, "Uid", uid);
            builder.AddComponentParameter(3, "DefaultValue", defaultValue);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion
    }
}
