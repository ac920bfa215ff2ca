/*
 * Downloads survey data from the central server: the questions, the profiles and the profile
 * questions. Each method is an independent GET whose JSON reply is returned as the deserialized
 * sequence. The three can be called in any order, and combining their results is left to the
 * caller.
 */
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Garvifen.BusinessObjects.Survey;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Integration.Api.Extensions;

namespace Galdelin.Kiosk.Integration.Api.Clients
{
    internal class SurveyApiClient(IServiceProvider serviceProvider,
        IHttpClientFactory httpClientFactory,
        IApiClientUrlService apiClientUrlService,
        HttpClient httpClient)
        : BaseClient(serviceProvider,
            httpClientFactory,
            apiClientUrlService,
            httpClient),
        ISurveyApiClient
    {
        protected override Type ClientInterfaceType => typeof(ISurveyApiClient);

        public async Task<IEnumerable<SurveyQuestion>> GetQuestionsAsync(CancellationToken token = default)
        {
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Update/SurveyQuestions");

            // No status check happens before ReadJsonAsync reads the reply; the other two
            // downloads behave the same way.
            var response = await HttpClient.GetAsync(url, token);
            var data = await response.ReadJsonAsync<IEnumerable<SurveyQuestion>>(token);

            return data;
        }

        public async Task<IEnumerable<SurveyProfiles>> GetProfilesAsync(CancellationToken token = default)
        {
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Update/SurveyProfile");

            var response = await HttpClient.GetAsync(url, token);
            var data = await response.ReadJsonAsync<IEnumerable<SurveyProfiles>>(token);

            return data;
        }

        public async Task<IEnumerable<SurveyProfileQuestion>> GetProfileQuestionsAsync(CancellationToken token = default)
        {
            // Same pattern as the other two downloads; only the path and the element type differ.
            var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Update/SurveyProfileQuestions");

            var response = await HttpClient.GetAsync(url, token);
            var data = await response.ReadJsonAsync<IEnumerable<SurveyProfileQuestion>>(token);

            return data;
        }
    }
}
