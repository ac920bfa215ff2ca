/*
 * Keeps a searchable, paged view of the payable services that updates on its own as the search
 * text, the page offset or the service list changes. The constructor builds the pipeline: each
 * refresh fetches the service list through MediatR, Map filters and ranks it against the current
 * text, and the result is cut into one page and paired with back and next flags. The public
 * methods only change the shared text and offset fields and then push a tick through _updates.
 * Handle triggers a refetch, and Dispose ends every subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Search;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Processing.ClientServices;
using MediatR;

namespace Galdelin.Kiosk.Processing.Search
{
    public class SearchContext : ISearchContext, IDisposable, INotificationHandler<ServicesUpdated>
    {
        private readonly IMapper _mapper;
        private const int DisplayCount = 12;

        /// <summary>
        /// Starts with a value, so the text and offset streams emit at once (null text, offset 0)
        /// without waiting for the first call.
        /// </summary>
        private readonly BehaviorSubject<Unit> _updates = new BehaviorSubject<Unit>(Unit.Value);
        private readonly Subject<Unit> _refresh = new Subject<Unit>();
        private readonly Subject<Unit> _disposed = new Subject<Unit>();
        
        /// <summary>
        /// A count of items for Skip, not a page number. GoNext and GoBack move it by one item.
        /// </summary>
        private int _currentOffset;
        private string _searchText;
        protected virtual bool IsCart => false;

        public IEnumerable<(IClientService, SearchPosition)> CurrentServices { get; private set; } = Array.Empty<(IClientService Service, SearchPosition Position)>();

        public SearchContext(IMapper mapper, IMediator mediator)
        {
            _mapper = mapper;
            // DistinctUntilChanged means a tick that only changes the offset never reaches Map, so
            // results are not filtered again when paging.
            var searchText = _updates.TakeUntil(_disposed).Select(_ => _searchText).DistinctUntilChanged();
            var lastInvokeResult = _updates.TakeUntil(_disposed).Select(_ => _currentOffset).DistinctUntilChanged();

            // StartWith loads the list once at construction. Replay(1) shares each fetch with
            // every subscriber, and AutoConnect connects on the first subscription, which is the
            // one just below.
            var services = _refresh
                .StartWith(Unit.Value)
                .TakeUntil(_disposed)
                .SelectMany(_ => 
                    Observable.FromAsync(async (token) =>
                        await mediator.Send(new GetSearchableServices(IsCart), token)
                    ).CombineLatest(searchText, Map)
                    .Catch(Observable.Empty<IEnumerable<(IClientService Service, SearchPosition Position)>>())
                ).Replay(1).AutoConnect();

            // CurrentServices holds Map's deferred sequence, so each enumeration runs the filter
            // and the mapper again.
            services.TakeUntil(_disposed).Subscribe(list => CurrentServices = list);

            // For example, an offset of 2 skips 2 items and takes 12, which gives items 3 to 14.
            Services = services.CombineLatest(lastInvokeResult).Select(x => x.Item1.Skip(x.Item2).Take(DisplayCount));
            CanGoBack = lastInvokeResult.Select(o => o > 0);
            // With 15 results and an offset of 3, Skip(15) is empty, so next is false.
            CanGoNext = services.CombineLatest(lastInvokeResult).Select(x => x.Item1.Skip(x.Item2 + DisplayCount).Any());
        }

        public IObservable<IEnumerable<(IClientService, SearchPosition)>> Services { get; }

        public IObservable<bool> CanGoBack { get; }

        public IObservable<bool> CanGoNext { get; }

        public void GoNext()
        {
            _currentOffset++;
            _updates.OnNext(Unit.Value);
        }

        public void GoBack()
        {
            _currentOffset--;
            _updates.OnNext(Unit.Value);
        }

        public void ChangeSearchText(string searchText)
        {
            _searchText = searchText;
            _currentOffset = 0;
            _updates.OnNext(Unit.Value);
        }

        /// <summary>
        /// Empty text makes Map return no services and puts the offset back to 0.
        /// </summary>
        public void ResetState()
        {
            ChangeSearchText(string.Empty);
        }

        private IEnumerable<(IClientService Service, SearchPosition Position)> Map(IEnumerable<Service> services, string searchText)
        {
            // Null or empty text shows nothing. It does not show every service.
            if (string.IsNullOrEmpty(searchText))
            {
                return Enumerable.Empty<(IClientService Service, SearchPosition Position)>();
            }

            // The parse result is discarded. Text that is not a number leaves intValue at 0.
            _ = int.TryParse(searchText, out var intValue);

            // A service whose Id equals the number keeps position 0 and length 0 whatever its
            // SearchKeys. Others are kept only where SearchKeys contains the text, ignoring case.
            // The list is ordered by payment count, highest first, then by how early the match
            // appears.
            return services.Select(service =>
            {
                var searchPosition = 0;
                var length = 0;
                
                if (service.Id != intValue)
                {
                    searchPosition = service.SearchKeys.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase);
                    length = searchText.Length;
                }

                return (service, searchPosition, length);
            })
            .Where(data => data.searchPosition >= 0)
            .OrderByDescending(o => o.service.Rate?.PaymentsCount ?? 0)
            .ThenBy(o => o.searchPosition)
            .Select(data =>
            {
                var position = new SearchPosition {StartIndex = data.searchPosition, Length = data.length};
                var clientService = _mapper.Map<ClientService>(data.service);
                return (Service: (IClientService)clientService, Position: position);

            });
        }

        /// <summary>
        /// _disposed first, so every TakeUntil chain ends before the subjects are completed. The
        /// IsDisposed checks let a repeated call skip subjects that are already disposed.
        /// </summary>
        public void Dispose()
        {
            _disposed.OnNext(Unit.Value);
            _disposed.OnCompleted();
            
            if (!_updates.IsDisposed)
            {
                _updates.OnCompleted();
                _updates.Dispose();
            }
            
            if (!_refresh.IsDisposed)
            {
                _refresh.OnCompleted();
                _refresh.Dispose();
            }
        }

        /// <summary>
        /// Fetches the list again and combines it with the text already entered.
        /// </summary>
        public Task Handle(ServicesUpdated notification, CancellationToken cancellationToken)
        {
            _refresh.OnNext(Unit.Value);
            return Task.CompletedTask;
        }
    }
}
