/*
 * Contract for tracking a default and a current API address and the last time the server was
 * online. It also exposes AddressChenged, to which BaseClient subscribes in order to rebuild its
 * HttpClient.
 */
using Galdelin.Kiosk.Integration.Api.Event;
using System;

namespace Galdelin.Kiosk.Integration.Api.Services
{
    public interface IApiClientUrlService
    {
        Uri DefaultAddress { get; }
        Uri CurrentAddress { get; }

        DateTime LastOnline { get; set; }


        void ChangeActiveAddress();
        /// <summary>
        /// Get the url of the API if necessary changes, and has an internet connection
        /// </summary>
        Uri GetCurrentAddress();
        /// <summary>
        /// Change status of the URL
        /// </summary>
        void ChangeCurrentAddressStatus(bool isReachable = true);

        event EventHandler<AddressChengedEventArgs> AddressChenged;
    }
}
