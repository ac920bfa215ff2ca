/*
 * Builds a request address string from a base path, an optional sub-path and query parameters,
 * through chained calls that end in ToString or an implicit string conversion. Query keys and
 * values are URL-encoded, and parameters with empty values are dropped.
 */
namespace Galdelin.Kiosk.Integration.Api
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Galdelin.Kiosk.Integration.Api.Services;
    using Galdelin.Kiosk.Utilities.Common.DI;

    using static System.Web.HttpUtility;

    public class UrlBuilder
    {
        private readonly string _basePath;
        private string _path;

        /// <summary>
        /// Resolved through the container on every read; only the constructor uses it, to check
        /// whether the current server address ends in a slash.
        /// </summary>
        private System.Uri BaseUri => DependencyManager.Resolve<IApiClientUrlService>()?.GetCurrentAddress();
        private Dictionary<string, string> _query = [];

        public UrlBuilder(string basePath)
        {
            _basePath = basePath.TrimEnd('/');

            // Example: with a current address ending in a slash and a basePath of '/payments/',
            // the stored base path becomes 'payments'.
            if (BaseUri?.AbsoluteUri?.EndsWith("/") == true && basePath.StartsWith('/'))
                _basePath = _basePath.TrimStart('/');
        }

        public UrlBuilder Path(string path)
        {
            _path = path.Trim('/');
            return this;
        }

        public UrlBuilder Query<T>(string key, T value)
        {
            // A null value formats as an empty string and is skipped; a repeated key makes
            // Dictionary.Add throw.
            var stringValue = $"{value}";

            if (!string.IsNullOrEmpty(stringValue))
                _query.Add(key, stringValue);

            return this;
        }

        public UrlBuilder Query(Dictionary<string, string> query)
        {
            // Replaces any parameters added before rather than merging with them.
            _query = query.Where(x => !string.IsNullOrEmpty(x.Value))
                .ToDictionary(x => x.Key, x => x.Value);
            return this;
        }

        public static implicit operator string(UrlBuilder builder)
        {
            return builder.ToString();
        }

        public override string ToString()
        {
            var builder = new StringBuilder(_basePath);

            if (_path != null)
                builder.Append('/').Append(_path);

            if (_query.Any())
            {
                var queryStrings = _query.Select(pair => UrlEncode(pair.Key) + "=" + UrlEncode(pair.Value));
                builder.Append($"?{string.Join("&", queryStrings)}");
            }

            return builder.ToString();
        }
    }
}
