/*
 * Supplies access tokens from a memory cache and fetches a new one through ITokenApiClient only on
 * a miss. The cache policy wraps a collapser, so concurrent misses share a single fetch instead of
 * each calling the token endpoint.
 */
namespace Galdelin.Kiosk.Integration.Api
{
    using Microsoft.Extensions.Caching.Memory;
    using Garvifen.BusinessObjects;
    using Polly;
    using Polly.Caching;
    using Polly.Caching.Memory;
    using Polly.Contrib.DuplicateRequestCollapser;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    internal class AuthTokenProvider : IAuthTokenProvider
    {
        private readonly ITokenApiClient _apiClient;

        private readonly IAsyncPolicy<ShortToken> _requestPolicy;

        public AuthTokenProvider(ITokenApiClient apiClient, IMemoryCache memoryCache)
        {
            _apiClient = apiClient;

            var memoryCacheProvider = new MemoryCacheProvider(memoryCache);
            var ttlCacheStrategy = new ResultTtl<ShortToken>(token =>
            {
                // The entry expires one minute before the token does: a token expiring 30 minutes
                // from now is cached for 29.
                var ttl = token.ExpiresOn - DateTime.Now - TimeSpan.FromMinutes(1);
                return new Ttl(ttl);
            });
            var cachePolicy = Policy.CacheAsync<ShortToken>(memoryCacheProvider.AsyncFor<ShortToken>(), ttlCacheStrategy);
            var coalescingPolicy = AsyncRequestCollapserPolicy<ShortToken>.Create();
            _requestPolicy = cachePolicy.WrapAsync(coalescingPolicy);
        }

        public async Task<string> GetTokenAsync(CancellationToken token)
        {
            // The operation key is also the cache key, so every caller shares one cached token.
            var context = new Context("City24Auth");

            var shortToken = await _requestPolicy.ExecuteAsync((_, ct) =>
            {
                return _apiClient.GetTokenAsync(ct);
            }, context, token);

            return $"{shortToken.AccessToken}";
        }
    }
}
