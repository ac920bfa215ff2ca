/*
 * Builds the numbered, paged list of payment buttons for the current payment session and hands the
 * paging object to its parent. On initialization, LoadServicesAsync gathers ServiceItem entries in
 * one of two ways: it converts the current payment's communal utilities into client services, or
 * it takes every payment in the context as is. It numbers the entries from 1 and wraps them in
 * PagingItems. SetPagingService stores that object and raises PagingServiceChanged.
 * BuildRenderTree draws one PaymentDetailsButton per item on the current page, and tapping a
 * button opens the requisites box for its service.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.Format;
using Galdelin.Kiosk.Processing;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetailsList
{
    public class DetailsDisplayer : BaseComponent
    {
        /// <summary>
        /// Page size passed to PagingItems when the list is built, so a new value only takes effect
        /// the next time LoadServicesAsync runs.
        /// </summary>
        [Parameter]
        public int ItemsOnPage { get; set; } = 4;

        [Inject]
        public IAppUIManager UIManager { get; set; }

        [Inject]
        public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        [Inject]
        public IClienveldeNixFactory ClienveldeNixFactory { get; set; }

        /// <summary>
        /// Paired with PagingServiceChanged in the Blazor Value/ValueChanged naming, so a parent
        /// can bind it both ways; every load replaces it with a freshly built paging object.
        /// </summary>
        [Parameter]
        public PagingItems<ServiceItem> PagingService { get; set; }
        [Parameter]
        public EventCallback<PagingItems<ServiceItem>> PagingServiceChanged { get; set; }

        /// <summary>
        /// Read from the context on each access, so it always reflects whichever payment the
        /// context currently points at.
        /// </summary>
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            await LoadServicesAsync();
        }

        private async Task OnServiceClick(ServiceItem serviceItem)
        {
            UIManager.ShowRequisitesBox(serviceItem.Service);
        }

        public async Task LoadServicesAsync()
        {
            var list = new List<ServiceItem>();

            int? count = 1;

            // The communal path is taken only when the session holds exactly one payment whose
            // communal context has utilities and asks for conversion; otherwise every payment is
            // listed as is.
            if (ClienveldeNixsContext.ClienveldeNixs.Count == 1
                && ClienveldeNix?.CommunalInfoContext?.CommunalUtilities?.HasItems() == true
                && ClienveldeNix?.CommunalInfoContext?.ConvertToClientServices == true)
            {
                var commService = ClienveldeNix.CommunalInfoContext
                    .CommunalUtilities?.Where(x => x.UtilityToPay);

                // Only utilities marked UtilityToPay are converted, and the number advances only
                // on a successful conversion, so if the second of three fails the third is shown
                // as number 2.
                foreach (var comm in commService)
                {
                    var convertedService =
                        await ClienveldeNixFactory.ConvertCommunalToClientService(comm, true, Data.Enums.PaymentSource.Scan, ClienveldeNix.ServiceId);
                
                    if (convertedService.Ok is not null)
                    {
                        list.Add(new ServiceItem() { Id = count.Value, Service = convertedService.Ok });
                        count++;
                    }
                }
            }
            else if (ClienveldeNixsContext.ClienveldeNixs.Count != list.Count)
            {
                // The list is still empty when this branch is tested, so it runs whenever the
                // context holds any payment; three payments become items numbered 1, 2 and 3.
                foreach (var clientService in ClienveldeNixsContext.ClienveldeNixs)
                {
                    list.Add(new ServiceItem() { Id = count.Value, Service = clientService });
                    count++;
                }
            }

            var pagingItems = new PagingItems<ServiceItem>(list, ItemsOnPage, this)
            {
                GetItemToScroll = GetItemToScroll,
                DontRefreshUnchangedPage = true,
            };

            await SetPagingService(pagingItems);
        }

        /// <summary>
        /// Picks the last item whose service is paid, or null when none is paid or the sequence
        /// itself is null.
        /// </summary>
        private ServiceItem GetItemToScroll(IEnumerable<ServiceItem> Items)
        {
            if (Items == null) return default;

            return Items.LastOrDefault(x => x.Service.IsPaid);
        }

        private async Task SetPagingService(PagingItems<ServiceItem> pagingItems)
        {
            PagingService = pagingItems;
            await NotifyPagingServiceChanged();
        }

        private async Task NotifyPagingServiceChanged()
        {
            if (PagingServiceChanged.HasDelegate)
                await PagingServiceChanged.InvokeAsync(PagingService);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("details-displayer-container", new[] { CssClass }));

            foreach (var item in PagingService.Items)
            {
                builder.OpenComponent<PaymentDetailsButton>(2);
                builder.AddComponentParameter(3, nameof(PaymentDetailsButton.Number), item.Id);
                builder.AddComponentParameter(4, nameof(PaymentDetailsButton.ClienveldeNix), item.Service);
                builder.AddComponentParameter(5, nameof(PaymentDetailsButton.IsPaid), item.Service.IsPaid);
                // Each loop iteration captures its own item, so every button opens the service it
                // shows; sequence numbers repeat per iteration and no key is set, so Blazor
                // matches buttons to items by position.
                builder.AddComponentParameter(6, "OnClickAction", EventCallback.Factory.Create(this, () => OnServiceClick(item)));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
