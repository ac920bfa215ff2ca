/*
 * Keeps the ordered list of back-end server addresses and which one is current, merging addresses
 * stored in the repository with hosts from ApiOptions. Callers mark the current address reachable
 * or not, ask to switch to the next one, and read GetCurrentAddress, which falls back to a
 * configured default while nothing is selected. The list is loaded once in the constructor and
 * again when the host starts the service. LastOnline is a persisted timestamp that decides when an
 * address with a ConnectAfter delay may be chosen again.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using Galdelin.Kiosk.Data.Repository.Others;
using Galdelin.Kiosk.Integration.Api.Event;
using Intefaces.Factories;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SettingsConfig;
using SettingsConfig.Sections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

namespace Galdelin.Kiosk.Integration.Api.Services
{
    internal class ApiClientUrlService : IApiClientUrlService, IHostedService
    {
        private readonly ILogger<ApiClientUrlService> Log;
        private readonly IOptions<ApiOptions> _apiOptions;
        private readonly IScopedServiceFactory _serviceFactory;
        private readonly SettingsManager _settingsManager;
        private readonly KioskPropertiesRepository _kioskPropertiesRepository;
        private readonly AddressesRepository _addressesRepository;
        private DateTime? _lastOnline;

        protected List<Address> Addresses { get; private set; }
        protected NetworkSettings NetworkSettings => _settingsManager.Settings.NetworkSettings;

        public event EventHandler<AddressChengedEventArgs> AddressChenged;

        public ApiClientUrlService(ILogger<ApiClientUrlService> logger, IOptions<ApiOptions> apiOptions, IScopedServiceFactory scopedServiceFactory)
        {
            Log = logger;
            _apiOptions = apiOptions;
            _serviceFactory = scopedServiceFactory;
            // These are resolved once and kept for the service's whole lifetime.
            _settingsManager = _serviceFactory.Resolve<SettingsManager>();
            _kioskPropertiesRepository = _serviceFactory.Resolve<KioskPropertiesRepository>();
            _addressesRepository = _serviceFactory.Resolve<AddressesRepository>();
            Initialize();
        }

        /// <summary>
        /// -1 means no address is selected, which holds only before loading or while the loaded
        /// list is empty.
        /// </summary>
        private int _currentAddressIdx = -1;
        private int CurrentAddressIdx
        {
            get { return _currentAddressIdx; }
            set { _currentAddressIdx = value; }
        }


        public DateTime LastOnline
        {
            get
            {
                // Loaded lazily from the kiosk properties; when nothing is stored, the current
                // time is used and kept in memory only, not written back.
                if (!_lastOnline.HasValue)
                {
                    var lastOnlineStr = _kioskPropertiesRepository.GetKioskProperty(KioskPropertyKeys.LastOnlineDate);
                    if (!string.IsNullOrEmpty(lastOnlineStr))
                    {
                        _lastOnline = DateTime.ParseExact(lastOnlineStr, "MM.dd.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        _lastOnline = DateTime.Now;
                    }
                }
                return _lastOnline.Value;
            }
            set
            {
                // Writes only when the new value is more than one minute later than the current
                // one. With LastOnline at 10:00:00, setting 10:00:45 changes nothing, while
                // 10:01:30 is stored and cached. Earlier values are ignored as well.
                if ((value - LastOnline).TotalMinutes > 1)
                {
                    _kioskPropertiesRepository.UpdateKioskProperty(KioskPropertyKeys.LastOnlineDate, value.ToString("MM.dd.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                    _lastOnline = value;
                }
            }
        }

        public void ChangeCurrentAddressStatus(bool isReachable = true)
        {
            if (CurrentAddressIdx != -1)
            {
                var currentAddress = Addresses[CurrentAddressIdx];
                // A known status is overwritten when it differs. An unknown (null) status changes
                // only when marking the address unreachable, so a success report leaves it null.
                if ((currentAddress.Reachable != null && currentAddress.Reachable != isReachable)
                    || (!isReachable && currentAddress.Reachable == null))
                {
                    currentAddress.Reachable = isReachable;
                }
            }
        }
        public void ChangeActiveAddress()
        {
            if (CurrentAddressIdx != -1 && Addresses.Count > 1)
            {
                // Moves round-robin: with three addresses, index 2 wraps to 0.
                if (CurrentAddressIdx < Addresses.Count - 1)
                    CurrentAddressIdx++;
                else
                    CurrentAddressIdx = 0;

                var currentAddrs = Addresses[CurrentAddressIdx];

                // An address with a positive ConnectAfter is skipped until that many minutes have
                // passed since LastOnline, and the search moves on recursively to the next
                // address. When no address may be chosen yet, the next one is taken as it is.
                if (currentAddrs.ConnectAfter is not null && currentAddrs.ConnectAfter > 0 &&
                    DateTime.Now <= LastOnline.AddMinutes(currentAddrs.ConnectAfter.Value) &&
                    Addresses.Any(a => a.ConnectAfter is null || a.ConnectAfter <= 0 || DateTime.Now > LastOnline.AddMinutes(a.ConnectAfter.Value)))
                {
                    ChangeActiveAddress();
                    return;
                }

                // The event and the log fire only for the address finally chosen, not for the
                // skipped ones.
                OnAddressesChanged(currentAddrs.Uri);
                Log.LogInformation($"Kiosk.Api url was changed. Current Kiosk.Api URL: {currentAddrs.Uri}");
            }
        }

        public Uri CurrentAddress => Addresses.Count == 0 || CurrentAddressIdx == -1 ? null : Addresses[CurrentAddressIdx].Uri;

        public Uri DefaultAddress
        {
            get
            {
                // Fallback order: the KioskApiURL network setting, then ApiOptions.Host, then a
                // hard-coded address, each passed through the normalizing helper.
                if (!string.IsNullOrWhiteSpace(NetworkSettings.KioskApiURL))
                    return new Uri(UrFormatlHelper.NormalizeBaseUrl(NetworkSettings.KioskApiURL));

                if (_apiOptions.Value.Host is Uri value)
                    return UrFormatlHelper.NormalizeBaseUri(value);

                return new Uri(UrFormatlHelper.NormalizeBaseUrl("http://api.kiosk-backend.example:8088/api/"));
            }
        }

        public Uri GetCurrentAddress()
        {
            return CurrentAddress ?? DefaultAddress;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            var hostAddresses = await _addressesRepository.GetByTypeAsync(ServiceTypes.KioskApi, cancellationToken);

            var list = _apiOptions?.Value?.Hosts?
                .Select(h => new Address { Uri = h }) ?? Enumerable.Empty<Address>();
            // Repository addresses come first, and Union drops duplicates as Address equality
            // defines them. The result replaces the list built in the constructor.
            Addresses = hostAddresses.Union(list).ToList();

            // Picks the first address not known to be unreachable. If all are unreachable it
            // starts at the first one, and an empty list leaves -1.
            CurrentAddressIdx = Addresses.FindIndex(a => a.Reachable == null || a.Reachable == true);

            if (CurrentAddressIdx == -1 && Addresses.Any())
                CurrentAddressIdx = 0;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        private void Initialize()
        {
            // Blocks on the repository call so the list is usable before StartAsync runs; the
            // selection that follows matches StartAsync.
            var hostAddresses = TaskHelper.RunSync(_addressesRepository.GetByTypeAsync(ServiceTypes.KioskApi, CancellationToken.None));

            var list = _apiOptions?.Value?.Hosts?
                .Select(h => new Address { Uri = h }) ?? Enumerable.Empty<Address>();
            Addresses = hostAddresses.Union(list).ToList();

            CurrentAddressIdx = Addresses.FindIndex(a => a.Reachable == null || a.Reachable == true);

            if (CurrentAddressIdx == -1 && Addresses.Any())
                CurrentAddressIdx = 0;
        }
        private void OnAddressesChanged(Uri newAddress)
        {
            AddressChenged?.Invoke(this, new AddressChengedEventArgs(newAddress));
        }
    }
}
