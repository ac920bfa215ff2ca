/*
 * Connects the search text input to the search context. Every change to the typed content is
 * forwarded to the context, and paging is delegated to it. Picking a service sends a MediatR
 * LoadService request. The keyboard is attached when the page is created. On dispose the keyboard
 * is detached and the search context is disposed, so the context lasts no longer than this view
 * model.
 */
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.ClientService.Search;
using Galdelin.Kiosk.Common.Interfaces.Search;
using Galdelin.Kiosk.Common.Interfaces.States;
using Galdelin.Kiosk.Common.Payments;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using Galdelin.Kiosk.Data.Enums;
using MediatR;
using System.Reactive;
using System.Reactive.Linq;
using Unit = MediatR.Unit;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Common
{
    [PublicAPI]
    public class SearchVM : ReactiveVM
    {
        private readonly IKeyboardContext _keyboardContext;
        private readonly ISearchContext _searchContext;
        private readonly IMediator _mediator;

        public ReactiveProperty<IEnumerable<SearchItemDto?>> Services { get; }
        public ReactiveProperty<bool> CanGoNext { get; }
        public ReactiveProperty<bool> CanGoBack { get; }

        public IUserInput SearchText { get; }

        public override Task OnCreatedAsync()
        {
            _keyboardContext.Attach(SearchText);

            // The subscription ends at Destroyed, so text typed after the page is torn down never
            // reaches the search context.
            SearchText.Observe(o => o.Content)
                .TakeUntil(Destroyed)
                .Subscribe(o =>
                {
                    _searchContext.ChangeSearchText(o);
                });

            return base.OnCreatedAsync();
        }

        public override void Dispose()
        {
            _keyboardContext.Detach();
            _searchContext.Dispose();
            base.Dispose();
        }

        public void GoNext()
        {
            _searchContext.GoNext();
        }

        public void GoBack()
        {
            _searchContext.GoBack();
        }

        public async Task LoadService(ServiceDto serviceDto)
        {
            // The request is cancelled through ModelDisposedToken if the page goes away while the
            // service is loading.
            await _mediator.Send(
                new App.MediatR.LoadService(serviceDto), ModelDisposedToken);
        }
    }
}
