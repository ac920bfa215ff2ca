/*
 * Turns the raw service and button dictionaries into the lists that each kiosk screen shows, and
 * reacts to MediatR notifications. GetCombinedServices first places services under their parent
 * buttons and nests child buttons recursively. It then puts the surviving top-level buttons after
 * the services that have no parent button. The paging methods filter, sort and slice that combined
 * list for the home page, a group or a button, and write the full filtered total into the shared
 * display context. A ServicesUpdated notification pushes into the refresh subject, while
 * PaymentOpened pushes the service id and starts an unawaited warm-up that requests every shown
 * item and its nested children. Several methods write PaymentsCount and IsNew straight onto the
 * shared service objects, so the order in which pages are built decides what those flags read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using System.Collections.Generic;
using Galdelin.Kiosk.Common.Consts;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.Statistic;
using MediatR;
using Serilog;


namespace Galdelin.Kiosk.Processing.ClientServices
{
    public class ClientServicesContext : IClientServicesContext, IDisposable, INotificationHandler<ServicesUpdated>, INotificationHandler<PaymentOpened>
    {
        private readonly IPageThemeService _pageThemeService;
        private readonly IClienveldeNixsContext _clienveldeNixsContext;
        private readonly IStatisticAccounter _statisticAccounter;
        private readonly IMediator _mediator;
        /// <summary>
        /// Receives a single value and then completes in Dispose, so anything observing it sees the
        /// end of this context exactly once.
        /// </summary>
        private readonly Subject<Unit> _disposed;
        /// <summary>
        /// Being a BehaviorSubject, it keeps its latest value and gives it to each new subscriber;
        /// Handle(ServicesUpdated) pushes a new value into it.
        /// </summary>
        private readonly BehaviorSubject<Unit> _refresh;
        /// <summary>
        /// Carries the ServiceId of each PaymentOpened notification; it is completed and disposed
        /// in Dispose.
        /// </summary>
        private readonly Subject<int> _servicePayment;

        private readonly ClientServicesDisplayContext _displayContext;
        /// <summary>
        /// The second GetTopPageServices builds up to 15 main items plus up to MaxCountNewOnTopPage
        /// new ones, which reaches the same 20; the two button and group page sizes are equal, so
        /// page arithmetic matches.
        /// </summary>
        public const int MaxCountOnTopPage = 20;
        public const int MaxCountNewOnTopPage = 5;
        public const int MaxCountOnGroupPage = 25;
        public const int MaxCountOnButtonPage = 25;

        // Последние показанные кнопки на главной
        private IClientService _lastFirstTop;
        private IClientService _lastSecondTop;
        /// <summary>
        /// Read only in cart mode by the second GetTopPageServices, where it takes one of the 15
        /// main slots and is placed first.
        /// </summary>
        private IClientService _lastMainBig;

        protected virtual Serilog.ILogger Logger { get; } = Log.ForContext<ClientServicesContext>();


        /// <summary>
        /// These counters only forward to _displayContext, so the state lives there and is shared
        /// with anyone holding DisplayContext.
        /// </summary>
        public int DisplayGroupCount
        {
            get => _displayContext.DisplayGroupCount;
            set => _displayContext.DisplayGroupCount = value;
        }

  

        public int GroupCount
        {
            get => _displayContext.GroupCount;
            set => _displayContext.GroupCount = value;
        }

        public int ServiceCount
        {
            get => _displayContext.ServiceCount;
            set => _displayContext.ServiceCount = value;
        }

        public int LastServiceCount { get; set; }

        /// <summary>
        /// True while groups remain past the current window; for example, offset 0 with 6 shown out
        /// of 10 gives 6 &lt; 10, so it is true, and offset 4 gives 10 &lt; 10, so it is false.
        /// </summary>
        private bool NeedGroupOffset => GroupOffset + DisplayGroupCount < GroupCount;

        public int GroupOffset { get; private set; }


        public IObservable<IEnumerable<IClientService>> Services { get; }

        public int GroupPage => _displayContext.GroupPage;

        public IObservable<IClientService> FistTopService { get; }
        public IObservable<IClientService> SecondTopService { get; }
        public IObservable<IClientService> MainBigService { get; }
        public IObservable<IClientService> UniversalService { get; }
        public IObservable<IClientService> ArmyAssistanceService { get; }

        public IObservable<IEnumerable<ServiceGroup>> Groups { get; }

        public IObservable<IEnumerable<GroupInfo>> GroupInfos { get; }

        public IObservable<IClientService> CurrentButton { get; }

        public IClientServicesDisplayContext DisplayContext => _displayContext;

        /// <summary>
        /// False here, so no cart filtering happens; a subclass returning true makes the top and
        /// group queries keep only services whose PayMethods contain PayMethod, and reserves a main
        /// slot for _lastMainBig.
        /// </summary>
        protected virtual bool IsCart => false;

        /// <summary>
        /// Read through the payments context each time a deferred query is enumerated, so a count
        /// and a page built from the same query use the value current at each enumeration.
        /// </summary>
        protected int PayMethod => _clienveldeNixsContext.PaymentMethod;

        /// <summary>
        /// What one read of the catalogue gives every screen: the combined list (services without a
        /// parent button, then the top-level buttons), the buttons by id, the groups shown and the
        /// featured services.
        /// </summary>
        private sealed record Catalogue(List<IClientService> Services, Dictionary<int, ClientServiceButton> Buttons,
            List<ServiceGroup> Groups, IClientService FirstTop, IClientService SecondTop, IClientService MainBig,
            IClientService Universal, IClientService ArmyAssistance);

        public ClientServicesContext(IMediator mediator, IMapper mapper, IPageThemeService pageThemeService,
            IClienveldeNixsContext clienveldeNixsContext, IStatisticAccounter statisticAccounter)
        {
            _mediator = mediator;
            _pageThemeService = pageThemeService;
            _clienveldeNixsContext = clienveldeNixsContext;
            _statisticAccounter = statisticAccounter;
            _disposed = new Subject<Unit>();
            _refresh = new BehaviorSubject<Unit>(Unit.Value);
            _servicePayment = new Subject<int>();
            // The cart keeps its navigation in a display context of its own.
            _displayContext = this is MultiplyClientServicesContext cart
                ? new MultiplyClientServicesDisplayContext(cart, statisticAccounter)
                : new ClientServicesDisplayContext(this, statisticAccounter);

            // The catalogue is read on the first subscription, again on every ServicesUpdated and
            // after every opened payment (popularity and the cart's payment method change); the
            // last read is shared with every screen. A failed read is logged and keeps the last one.
            var catalogue = _refresh
                .Merge(_servicePayment.Select(_ => Unit.Value))
                .TakeUntil(_disposed)
                .Select(_ => Observable.FromAsync(token => LoadCatalogueAsync(mapper, token))
                    .Catch<Catalogue, Exception>(e =>
                    {
                        Logger.Error(e, "Services catalogue error: {Message}", e.Message);
                        return Observable.Empty<Catalogue>();
                    }))
                .Switch()
                .Replay(1)
                .AutoConnect();
            var display = _displayContext.AsObservable();

            Groups = catalogue.Select(x => (IEnumerable<ServiceGroup>)x.Groups);
            GroupInfos = catalogue.Select(x => x.Groups.Select(ServiceGroupMap.GetGroupInfo).ToList());
            FistTopService = catalogue.Select(x => x.FirstTop);
            SecondTopService = catalogue.Select(x => x.SecondTop);
            MainBigService = catalogue.Select(x => x.MainBig);
            UniversalService = catalogue.Select(x => x.Universal);
            ArmyAssistanceService = catalogue.Select(x => x.ArmyAssistance);
            CurrentButton = catalogue.CombineLatest(display, (c, d) =>
                d.ButtonId is int id && c.Buttons.TryGetValue(id, out var button) ? (IClientService)button : null);
            // A button opened from the home page lists its children for the home page; one opened
            // in a group, for the group. Each page writes its full count into the display context.
            Services = catalogue.CombineLatest(display, (c, d) =>
                d.ButtonId is int buttonId
                    ? d.GroupId == null
                        ? GetForMainButtonServices(c.Buttons, d, buttonId, d.Page)
                        : GetButtonServices(c.Buttons, d, buttonId, d.Page)
                    : d.GroupId is int groupId
                        ? GetGroupServices(c.Services, d, groupId, d.Page)
                        : GetTopPageServices(c.Services, d, _lastFirstTop, _lastSecondTop));

            display.Select(d => d.GroupId).DistinctUntilChanged().Skip(1).TakeUntil(_disposed)
                .Subscribe(groupId => _ = SetBackgroundByGroup(groupId));
        }

        private async Task<Catalogue> LoadCatalogueAsync(IMapper mapper, CancellationToken token)
        {
            var services = (await _mediator.Send(new GetServices(IsCart), token) ?? new List<Service>())
                .ToDictionary(x => x.Id, x => mapper.Map<ClientService>(x));
            var buttons = (await _mediator.Send(new GetButtons(), token) ?? new List<Button>())
                .ToDictionary(x => x.Id, x => mapper.Map<ClientServiceButton>(x));
            var rates = (await _mediator.Send(new GetServiceRates(), token) ?? new List<ServiceRate>())
                .ToDictionary(x => x.Id, x => x.PaymentsCount);
            var groups = await _mediator.Send(new GetServiceGroups(), token) ?? new List<ServiceGroup>();
            var combined = GetCombinedServices(services, buttons, rates).ToList();
            GroupCount = groups.Count;

            // A featured service under a button is shown as its button; one of the catalogue keeps
            // its counters.
            IClientService Map(Service service) => ToServiceOrParentButton(service, buttons,
                s => services.TryGetValue(s.Id, out var known) ? known : mapper.Map<ClientService>(s));
            var payMethod = IsCart ? PayMethod : 0;
            var tops = await _mediator.Send(new GetTopButtons(payMethodId: payMethod), token) ?? new List<Service>();
            _lastFirstTop = Map(tops.ElementAtOrDefault(0));
            _lastSecondTop = Map(tops.ElementAtOrDefault(1));
            _lastMainBig = Map(await _mediator.Send(new GetMainBigService(payMethodId: payMethod), token));

            return new Catalogue(combined, buttons, groups, _lastFirstTop, _lastSecondTop, _lastMainBig,
                Map(await _mediator.Send(new GetUniversalService(), token)),
                Map(await _mediator.Send(new GetArmyAssistanceService(), token)));
        }

        /// <summary>
        /// Returns the services that have no parent button first, in dictionary order, then the
        /// top-level buttons in the order of buttons.Values. As a side effect it fills each
        /// button's ChildItems through AddChildItem and sets PaymentsCount on every service that is
        /// not closed and has an entry in serviceRates.
        /// </summary>
        private IEnumerable<IClientService> GetCombinedServices(
            IDictionary<int, ClientService> services,
            IDictionary<int, ClientServiceButton> buttons,
            IDictionary<int, int> serviceRates)
        {
            // Создаём комбинированный список без цен
            var combinedServices = new List<IClientService>();

            // Создаём словарь для быстрого поиска всех услуг по кнопкам
            var buttonServicesMap = new Dictionary<int, Dictionary<int, IClientService>>();

            // Заполняем комбинированный список и словарь буфера
            foreach (var service in services.Values)
            {
                // Closed services are left out everywhere, including when a button lists them in
                // its own Services.
                if(service.Position.HasFlag(Position.ClosedService))
                    continue;
                //Заполняем данные выплат по услугам
                if (serviceRates.TryGetValue(service.Id, out var value))
                    service.PaymentsCount = value;


                if (!service.ParentButtonId.HasValue)
                {
                    // Услуга без родительской кнопки - идет напрямую в комбинированный список
                    combinedServices.Add(service);
                }
                else
                {
                    // A service whose ParentButtonId is not in the buttons dictionary appears
                    // neither at the top level nor under any button.
                    if (buttons.TryGetValue(service.ParentButtonId.Value, out _))
                    {
                        // Добавляем услугу в буфер для соответствующей кнопки
                        if (!buttonServicesMap.TryGetValue(service.ParentButtonId.Value, out var dic))
                        {
                            dic = new();
                            buttonServicesMap[service.ParentButtonId.Value] = dic;
                        }
                        // Keyed by service Id, so a service that reaches a button both through
                        // ParentButtonId and through button.Services is added only once.
                        dic[service.Id] = service;
                    }
                }
            }

            // Создаём словарь дочерних кнопок для быстрого поиска: parentId -> children
            var childButtonsMap = buttons.Values
                .Where(b => b.ParentButtonId.HasValue)
                .GroupBy(b => b.ParentButtonId!.Value)
                .ToDictionary(g => g.Key, g => g.ToList());

            // Словарь для отслеживания, какие кнопки уже построены
            var builtButtons = new HashSet<int>();
            // Множество кнопок, которые сейчас строятся (защита от циклов)
            var buildingButtons = new HashSet<int>();

            // Рекурсивная функция для построения кнопки с её услугами (включая вложенные кнопки)
            void BuildButton(ClientServiceButton button)
            {
                // A button already visited, whether from the outer loop or from a parent's
                // recursion, returns at once, so its children are attached only once and a cycle
                // such as A -> B -> A stops when A is met again.
                if (!builtButtons.Add(button.Id))
                    return;

                // Защита от циклических ссылок (кнопка A -> B -> A)
                if (!buildingButtons.Add(button.Id))
                    return;

                // Берём буфер услуг кнопки, создавая его при отсутствии
                if (!buttonServicesMap.TryGetValue(button.Id, out var ownServices))
                {
                    ownServices = new();
                    buttonServicesMap[button.Id] = ownServices;
                }

                // Дополняем буфер услугами, привязанными к самой кнопке
                var buttonServices = button.Services;
                // Only entries of button.Services that exist in the services dictionary and are
                // not closed are taken, and they are merged into the same Id-keyed buffer.
                if (services != null)
                {
                    foreach (var buttonService in buttonServices)
                    {
                        if (services.TryGetValue(buttonService.Id, out var clientService) && !clientService.Position.HasFlag(Position.ClosedService))
                            ownServices[clientService.Id] = clientService;
                    }
                }

                // Сначала добавляем собственные услуги кнопки
                foreach (var service in ownServices.Values)
                {
                    // Own services are attached before nested buttons, so in ChildItems the
                    // services always come before the sub-buttons.
                    button.AddChildItem(service);
                }

                // Затем рекурсивно добавляем вложенные кнопки
                if (childButtonsMap.TryGetValue(button.Id, out var childButtons))
                {
                    foreach (var childButton in childButtons)
                    {
                        // The child is built first, so its items are in place before MinServId is
                        // checked. A child whose MinServId is zero or less is not attached, and
                        // because it has a ParentButtonId it is also filtered out of the top-level
                        // list.
                        BuildButton(childButton);
                        if (childButton.MinServId > 0)
                        {// Добавляем дочернюю кнопку в родительскую только если там нужное колличество услуг
                            button.AddChildItem(childButton);
                        }
                    }
                }

                // Cleared when the build finishes, so the set only holds the chain currently being
                // built.
                buildingButtons.Remove(button.Id);
            }

            // Обрабатываем все кнопки
            foreach (var button in buttons.Values)
            {
                // Every button is visited, including ones reached by no parent; a child met here
                // before its parent is built early, and the parent later only attaches it.
                BuildButton(button);
            }

            // Находим все кнопки, которые имеют в себе ClientService (напрямую или через вложенность)
            var buttonsWithClientServices = buttons.Values
                .Where(o=>ClientServicesContext.GetAllChildClientServices(o).OfType<ClientService>().Any())
                .Where(o => !o.ParentButtonId.HasValue);
          
            // Вспомогательный метод: если кнопка содержит только одну подкнопку с услугами,
            // "разворачиваем" её до самого глубокого уровня, пока не найдём кнопку с несколькими услугами
            IClientService UnwrapSingleChildButtons(IClientService item)
            {
                // Button A holding only button B, which holds S1 and S2, becomes B; A holding only
                // S1 becomes S1 itself. A button with zero or several children is returned as it
                // is.
                while (item is ClientServiceButton btn && btn.ChildItems.Count == 1)
                {
                    item = btn.ChildItems[0];
                }
                return item;
            }

            // Добавляем кнопки в КОНЕЦ комбинированного списка, сохраняя их исходный порядок
            foreach (var button in buttonsWithClientServices)
            {
                var unwrapped = UnwrapSingleChildButtons(button);
                // The top-level list is filtered lazily here, so the GetAllChildClientServices
                // walk runs during this loop and stops at the first ClientService found in each
                // button's tree.
                combinedServices.Add(unwrapped);
            }

            return combinedServices;
        }


        /// <summary>
        /// Items flagged FirstComunalService come first, and items flagged FixedTop sort after
        /// unflagged ones, since false orders before true. Ties are broken by GroupPriority
        /// descending, PaymentsCount descending, Importance ascending with null as 999, then Id.
        /// skipPage 2 skips 50 items and returns items 51 to 75.
        /// </summary>
        private List<IClientService> GetGroupServices(
            IEnumerable<IClientService> services,
            int groupId,
            int skipPage)
        {
            var result= services
                //Фильтруем услуги по выбранной группе
                .Where(x => x.ServiceGroupId == groupId)
                //Если услуга первая то выводим первой
                .OrderByDescending(x => x.Position.HasFlag(Position.FirstComunalService))
                .ThenBy(x => x.Position.HasFlag(Position.FixedTop))
                // Сортируем по приоритету в группе
                .ThenByDescending(x => x.GroupPriority??0)
                // Затем по популярности
                .ThenByDescending(x => x.PaymentsCount)
                // Затем по важности
                .ThenBy(x => x.Importance ?? 999)
                // Затем по Id для стабильности
                .ThenBy(x => x.Id)
                .Skip(skipPage * MaxCountOnGroupPage)
                .Take(MaxCountOnGroupPage)
                .ToList();

            return result;
        }
        private IEnumerable<IClientService> GetButtonServices(
            IDictionary<int, ClientServiceButton> buttons,
            int buttonId,
            int skipPage)
        {
            // A null GroupPriority or Importance sorts before any number, because OrderBy on a
            // nullable int puts null first; an unknown buttonId gives an empty sequence.
            if (buttons.TryGetValue(buttonId, out var cs))
            {
                var result =  cs.ChildItems
                    .OrderBy(s => s.GroupPriority)
                    .ThenByDescending(x => x.PaymentsCount)
                    .ThenBy(x => x.Importance)
                    .Skip(skipPage * MaxCountOnGroupPage)
                    .Take(MaxCountOnGroupPage)
                    .ToList();
                return result;

            }
            return Enumerable.Empty<IClientService>();
        }
        /// <summary>
        /// When a service sits under a known button, the button is returned in place of the service
        /// and mapService is never called; a parent id missing from the dictionary falls back to
        /// mapping the service.
        /// </summary>
        public static IClientService ToServiceOrParentButton(Service service, IReadOnlyDictionary<int, ClientServiceButton> buttons, Func<Service, ClientService> mapService)
        {
            if (service == null)
                return null;
            if (service.ParentButtonId != null && buttons.TryGetValue(service.ParentButtonId.Value, out var parent))
                return parent;
            return mapService(service);
        }

        /// <summary>
        /// Excludes items by Id, drops TopPage-flagged items and keeps FirstTopPageService-flagged
        /// ones at the front, then returns at most MaxCountOnTopPage items.
        /// </summary>
        private List<IClientService> GetTopPageServices(
            IEnumerable<IClientService> services, 
            params IClientService[] exclude)
        {
            // Исключаем кнопки FirstTop и SecondTop из всего списка TopPage
            var excludeIds = exclude.Where(x => x != null).Select(x => x.Id).ToHashSet();

            var allServices = services
                .Where(o => !o.Position.HasFlag(Position.TopPage))
                .Where(o => !excludeIds.Contains(o.Id));


            // Если корзина — фильтруем по способам оплаты
            if (IsCart && PayMethod != PaymentMethod.Undefinited.GetId())
            {
                // Applied only when a payment method has been chosen; with the Undefinited id
                // every service stays.
                allServices = allServices.Where(x => x.PayMethods.Contains(PayMethod));
            }

            return allServices
                //Фиксируем первый сегмент
                .OrderByDescending(x => x.Position.HasFlag(Position.FirstTopPageService))
                // Сортируем по приоритету на главной
                .ThenByDescending(x => x.MainPriority ?? 0)
                // Затем по популярности
                .ThenByDescending(x => x.PaymentsCount)
                // Затем по важности
                .ThenBy(x => x.Importance ?? 999)
                // Затем по Id для стабильности
                .ThenBy(x => x.Id)
                .Take(MaxCountOnTopPage)
                .ToList();
        }
        /// <summary>
        /// Unlike the overload above, exclusion and deduplication go by MinServId, so a button and
        /// its unwrapped service that share a MinServId count as the same item.
        /// </summary>
        private IEnumerable<IClientService> GetTopPageServices(
            IEnumerable<IClientService> services,
            IClientServicesDisplayContext context,
            params IClientService[] exclude)
        {
            // Исключаем кнопки FirstTop и SecondTop из всего списка TopPage
            var excludeIds = exclude.Where(x => x != null).Select(x => x.MinServId).ToHashSet();


            // GroupPriority >= 0 is a lifted comparison, so a null priority fails it. Priorities
            // null, 0, 1 and 3 keep only 0 and 3, and InTechnicalBrake null counts as not in a
            // break.
            var allServices = services
                .Where(o => !(o.InTechnicalBrake ?? false))
                .Where(o => !o.Position.HasFlag(Position.TopPage) && !o.Position.HasFlag(Position.ClosedService))
                .Where(o => o.GroupPriority >= 0 && o.GroupPriority != 1)
                .Where(o => o.MinServId != 0)
                .Where(o => !excludeIds.Contains(o.MinServId));

            // Если корзина — фильтруем по способам оплаты
            if (IsCart && PayMethod != PaymentMethod.Undefinited.GetId())
            {
                allServices = allServices.Where(x => x.PayMethods.Contains(PayMethod));
            }

            // Сортируем по приоритету на главной
            var sortedServices = allServices.OrderByDescending(x => x.MainPriority ?? 0)
                // Затем по популярности
                .ThenByDescending(x => x.PaymentsCount)
                // Затем по важности
                .ThenBy(x => x.Importance ?? 999)
                // Затем по Id для стабильности
                .ThenBy(x => x.MinServId);

            //Берем услуги которые пойдут в главный сегмент
            var count = sortedServices.Count();
            // count comes from the sorted query before DistinctBy, so entries that share a
            // MinServId all count toward ServiceCount. DistinctBy keeps the first of them in sort
            // order. In cart mode with _lastMainBig set, Take(14) plus the insert below still
            // gives at most 15 items.
            var mainSegment = sortedServices
                .DistinctBy(x=>x.MinServId)//Удаляем дублирующие услуги 
                //Отсекаем 15 услуг для сушки места под услуги коммунальщиков
                .Take(15 - (IsCart && _lastMainBig != null ? 1 : 0))
                .ToList();

            // _lastMainBig is placed at index 0 without being checked against the items already
            // taken.
            if (IsCart && _lastMainBig != null)
            {
                mainSegment.Insert(0, _lastMainBig);
            }

           // Получаем топ-5 услуг, исключая уже выбранные ID
            var newSegment = allServices
                // Фильтруем услуги, исключая уже выбранные ID
                .Where(x => !mainSegment.Any(p => p.MinServId == x.MinServId))
                // Сортируем по важности только по новым услугам
                .OrderByDescending(x => x.NewPriority ?? 0)
                // По ID сервисов для стабильности среди тех кто толлько добавился
                .ThenByDescending(x => x.MinServId)
                // Берем 5 новых сервисов
                .Take(MaxCountNewOnTopPage)
                .ToList();
            // Помечаем новые услуги
            newSegment = newSegment.Select(x => { 
                // Sets the flag on the shared object itself, so it stays set until something
                // resets it, as the second GetGroupServices does for the items on its page.
                x.IsNew = true; // Помечаем, что услуга новая
                return x;
            }).ToList();

            // The new segment comes from the unsorted filtered set, minus any MinServId already in
            // the main segment, ordered by NewPriority and then by higher MinServId. The result is
            // up to 15 main items followed by up to 5 new ones.
            mainSegment.AddRange(newSegment);

            // ServiceCount gets the filtered total, not the number returned; every enumeration
            // above re-runs the deferred filter chain.
            context.ServiceCount = count;
            return mainSegment;
        }
        /// <summary>
        /// A service belongs to the group through its own ServiceGroupId or through any entry in
        /// Groups, so one service can appear on several group pages.
        /// </summary>
        private IEnumerable<IClientService> GetGroupServices(
            IEnumerable<IClientService> services,
            IClientServicesDisplayContext context,
            int groupId,
            int skipPage
            )
        {
            //Новая версия, делает связку услуги с группой
            var result = services
                //Фильтруем услуги по выбранной группе
                .Where(s => s.ServiceGroupId == groupId || s.Groups.Any(x=>x.Id==groupId))
                .Where(x=>x.GroupPriority!=-2)//-2 Значит услуга исключается полностью
                // Затем фильтруем по техническому перерыву
                .Where(x=>!(x.InTechnicalBrake??false));

            // Если корзина — фильтруем по способам оплаты
            if (IsCart && PayMethod != PaymentMethod.Undefinited.GetId())
            {
                result = result.Where(x => x.PayMethods.Contains(PayMethod));
            }
            // Descending with null read as 0 gives, for example, priorities 5, then 0 and null,
            // then -1, then -3 last. Within equal priority, non-FixedTop items come first, then
            // FirstComunalService ones, then popularity, importance with null as 999, and
            // MinServId.
            result = result
                // Сортируем по приоритету в группе
                .OrderByDescending(x => x.GroupPriority??0)
                .ThenByDescending(x => x.GroupPriority==-3?-3:x.GroupPriority??0)//-3 Значит их нужно выводить в последнюю очередь
                .ThenBy(x => x.Position.HasFlag(Position.FixedTop))
                .ThenByDescending(x => x.Position.HasFlag(Position.FirstComunalService))
                // Затем по популярности
                .ThenByDescending(x => x.PaymentsCount)
                // Затем по важности
                .ThenBy(x => x.Importance??999)
                // Затем по Id для стабильности
                .ThenBy(x=>x.MinServId);
            

            // The total is taken before paging, so the context sees every matching item while only
            // one page is returned.
            var count = result.Count();
            // Every returned item has IsNew cleared on the shared object, so a service flagged new
            // on the home page loses the flag once it appears on a group page.
            var items=result.Skip(skipPage * MaxCountOnGroupPage)
                .Take(MaxCountOnGroupPage)
                .Select(x => { 
                    x.IsNew = false; 
                    return x; })
                .ToList();
            context.ServiceCount = count;
            return items;
        }
        private IEnumerable<IClientService> GetButtonServices(
            IDictionary<int, ClientServiceButton> buttons,
            IClientServicesDisplayContext context,
            int buttonId,
            int skipPage)
        {
            // For an unknown buttonId an empty list is returned and context.ServiceCount keeps its
            // previous value.
            if (buttons.TryGetValue(buttonId, out var cs))
            {
                var result = cs.ChildItems
                    .Where(o => !o.Position.HasFlag(Position.ClosedService))
                    .OrderBy(s => s.GroupPriority)
                    .ThenByDescending(x => x.PaymentsCount)
                    .ThenBy(x => x.Importance);
                    
                var count = result.Count();

                var page=result.Skip(skipPage * MaxCountOnButtonPage)
                    .Take(MaxCountOnButtonPage)
                    .ToList();
                context.ServiceCount = count;
                return page;

            }
            return new List<IClientService>();
        }

        /// <summary>
        /// Differs from GetButtonServices by also dropping TopPage-flagged children, ordering by
        /// MainPriority with null as 0, and breaking ties by MinServId; an unknown buttonId again
        /// leaves ServiceCount unchanged.
        /// </summary>
        private IEnumerable<IClientService> GetForMainButtonServices(
            IDictionary<int, ClientServiceButton> buttons,
            IClientServicesDisplayContext context,
            int buttonId,
            int skipPage)
        {
            if (buttons.TryGetValue(buttonId, out var cs))
            {
                var result = cs.ChildItems
                    .Where(o => !o.Position.HasFlag(Position.ClosedService) && !o.Position.HasFlag(Position.TopPage))
                   .OrderByDescending(s => s.MainPriority ?? 0)
                    .ThenByDescending(x => x.PaymentsCount)
                    .ThenBy(x => x.Importance)
                    .ThenBy(x=>x.MinServId);

                var count = result.Count();

                var page = result.Skip(skipPage * MaxCountOnButtonPage)
                    .Take(MaxCountOnButtonPage)
                    .ToList();
                context.ServiceCount = count;
                return page;

            }
            return new List<IClientService>();
        }
        //Меняет фон страницы в завизимости от выбранной категории
        private Task SetBackgroundByGroup(int? groupId)
        {
            // Only group id 12 gets the named background class; every other id, including null,
            // clears it.
            if(groupId == 12) // ЖКХ
                return _pageThemeService.SetBackgroundClass("comunal-default-background");

            return _pageThemeService.ClearBackgroundClass();
        }

        /// <summary>
        /// Прогревает сервисы без авторизации:
        /// подтягивает основные услуги и всех их детей до конца дерева
        /// </summary>
        public async Task WarmUpMainServices(CancellationToken token = default)
        {
            try
            {
                // The warm-ups run one after another, and each catches and logs its own errors, so
                // one failing observable does not stop the rest.
                await SafeWarmUp(FistTopService, token);
                await SafeWarmUp(SecondTopService, token);
                await SafeWarmUp(MainBigService, token);
                await SafeWarmUp(UniversalService, token);

                // Для списков - они возвращают Observable<IEnumerable<T>>
                await SafeWarmUpMany(Services, token);
            }
            catch(Exception e)
            {
                Logger.Error("WarmUpMainServices error: " + e.Message);
            }
        }
        /// <summary>
        /// Безопасный прогрев: берёт первый результат и подгружает его
        /// </summary>
        public async Task SafeWarmUp(IObservable<IClientService> observable, CancellationToken token = default)
        {
            try
            {
                // The token is passed only to the mediator call, so waiting for the first value is
                // not cancelled by it; an observable that completes without a value throws here
                // and is logged.
                var service = await observable.FirstAsync();
                if (service != null)
                    await _mediator.Send(new GetServiceById(service.Id), token);
            }
            catch (Exception e)
            {
                Logger.Error("WarmUp error: " + e.Message);
            }
        }

        private async Task SafeWarmUpMany(IObservable<IEnumerable<IClientService>> observable, CancellationToken token = default)
        {
            try
            {
                // Only the first emitted list is used, and each item in it is walked depth-first
                // one request at a time.
                var list = await observable.FirstAsync();
                foreach (var service in list)
                    await WarmUpRecursive(service, token);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"WarmUpMany error: {e.Message}");
            }       
        }
        /// <summary>
        /// Рекурсивно загрузка всех детей
        /// </summary>
        private async Task WarmUpRecursive(IClientService service, CancellationToken token)
        {
            // A button is requested by its own Id before its children, so a tree A[S1, B[S2]] is
            // requested as A, S1, B, S2.
            await _mediator.Send(new GetServiceById(service.Id), token);
            if (service is ClientServiceButton button)
            {
                foreach (var child in button.ChildItems)
                    await WarmUpRecursive(child, token);
            }
        }
       

        public void Dispose()
        {
            // _disposed is signalled before the other subjects complete, and each subject
            // completes before it is disposed. After Dispose, calling OnNext on these subjects
            // throws ObjectDisposedException, so neither Handle may run afterwards. The container
            // disposes the one instance under each registration it has (the context and its
            // notification handlers): only the first call does the work.
            if (_refresh.IsDisposed)
                return;
            _disposed.OnNext(Unit.Value);
            _disposed.OnCompleted();
            _displayContext.Dispose();
            _refresh.OnCompleted();
            _refresh.Dispose();
            _servicePayment.OnCompleted();
            _servicePayment.Dispose();
        }

        public Task Handle(ServicesUpdated notification, CancellationToken token)
        {
            // Returns a completed task synchronously; any work triggered by the refresh runs in
            // whatever subscribes to _refresh.
            _refresh.OnNext(Unit.Value);
            return Task.CompletedTask;
        }
        public Task Handle(PaymentOpened notification, CancellationToken token)
        {
            _servicePayment.OnNext(notification.ServiceId);
            // The warm-up is started but not awaited, so Handle returns at once;
            // WarmUpMainServices logs its own errors.
            _ = WarmUpMainServices(token);
            return Task.CompletedTask;
        }


        internal static IEnumerable<IClientService> GetAllChildClientServices(IClientService service)
        {
            // A lazy pre-order walk that yields the item itself, then each child subtree in
            // ChildItems order; A[S1, B[S2]] yields A, S1, B, S2.
            yield return service; // сначала вернуть текущий элемент

            if (service is ClientServiceButton button)
            {
                foreach (var child in button.ChildItems)
                {
                    foreach (var childItem in GetAllChildClientServices(child))
                    {
                        yield return childItem;
                    }
                }
            }
        }
    }
}
