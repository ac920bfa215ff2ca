/*
 * Builds a per-endpoint table of whether request and response bodies are encrypted, and looks up a
 * request URI in it. Parse seeds the table with every DefaultEndpoints path set to encrypt both
 * ways, then lets a semicolon-separated settings string add or override entries. Find returns the
 * matching entry for an absolute non-HTTPS URI, or null when nothing applies.
 */
using System.Collections.Generic;

namespace Galdelin.Kiosk.Integration.Api.Encryption
{
    public sealed class EndpointEncryption
    {
        public bool EncryptRequest { get; init; }

        public bool EncryptResponse { get; init; }
    }

    public static class EndpointsEncryptionSettings
    {
        /// <summary>
        /// One shared instance is reused for every default entry; its init-only properties keep it
        /// from being changed through the table.
        /// </summary>
        private static readonly EndpointEncryption RequestAndResponse = new EndpointEncryption {EncryptRequest = true, EncryptResponse = true};

        public static readonly IReadOnlyList<string> DefaultEndpoints = new[]
        {
            "v1.0/Kiosk/Payment/Validate",
            "v1.0/Kiosk/Payment/Validate/Zip",
            "v1.0/Kiosk/Payment/Batch",
            "v1.0/Kiosk/Payment/Batch/Zip",
            "v1.0/Kiosk/Payment/Info",
            "v2.0/Kiosk/Payment/Info/GetAllZip",
            "v1.0/Kiosk/Payment/Info/GeveldeNixsByNcpId",
            "v1.0/Kiosk/Payment/Ncp/StartNcp",
            "v1.0/Kiosk/Payment/Ncp/StartNcp/Zip",
            "v1.0/Kiosk/Payment/Ncp/ConfirmNcp",
            "v1.0/Kiosk/Payment/Ncp/ConfirmNcp/Zip",
            "v1.0/Kiosk/Payment/Delivery",
            "v1.0/Kiosk/Payment/Delivery/Zip",
            "v1.0/Kiosk/Payment/Verification/Services",
            "v1.0/Kiosk/Payment/Verification/FieldsToFill",
            "v1.0/Kiosk/Payment/Verification/LiveFields",
            "v1.0/Kiosk/Payment/Verification/ValidateFields",
            "v1.0/Kiosk/Payment/Bank/GetCardNumberFromToken"
        };

        public static IReadOnlyDictionary<string, EndpointEncryption> Parse(string rawSettings)
        {
            // Keys are compared ignoring case, so settings written in any casing replace the
            // matching default.
            var result = new Dictionary<string, EndpointEncryption>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var endpoint in DefaultEndpoints)
            {
                result[Normalize(endpoint)] = RequestAndResponse;
            }

            if (string.IsNullOrWhiteSpace(rawSettings))
            {
                return result;
            }

            // The format is endpoint=requestFlag[,responseFlag] with pairs separated by ';'. For
            // example, "/v1.0/Kiosk/Payment/Info/=true" becomes key "v1.0/Kiosk/Payment/Info" with
            // request encryption only; later pairs overwrite earlier ones.
            var pairs = rawSettings.Split(';', System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in pairs)
            {
                var keyValue = pair.Split('=', System.StringSplitOptions.RemoveEmptyEntries);
                // Skips pairs such as "=true" or "a=b=c", which do not split into exactly two
                // non-empty parts.
                if (keyValue.Length != 2)
                {
                    continue;
                }

                var flags = keyValue[1].Split(',', System.StringSplitOptions.RemoveEmptyEntries);
                if (flags.Length == 0)
                {
                    continue;
                }

                result[Normalize(keyValue[0])] = new EndpointEncryption
                {
                    EncryptRequest = IsTrue(flags[0]),
                    EncryptResponse = flags.Length > 1 && IsTrue(flags[1])
                };
            }

            return result;
        }

        public static EndpointEncryption Find(this IReadOnlyDictionary<string, EndpointEncryption> settings, System.Uri requestUri)
        {
            // HTTPS and relative URIs never get encryption settings.
            if (!requestUri.IsAbsoluteUri || requestUri.Scheme == System.Uri.UriSchemeHttps)
            {
                return null;
            }

            var path = Normalize(requestUri.AbsolutePath);
            foreach (var (endpoint, encryption) in settings)
            {
                // Matching whole trailing segments lets a path such as api/v1.0/Kiosk/Payment/Info
                // match "v1.0/Kiosk/Payment/Info", while xv1.0/Kiosk/Payment/Info does not. The
                // first match in enumeration order is returned.
                if (path.Equals(endpoint, System.StringComparison.OrdinalIgnoreCase) || path.EndsWith("/" + endpoint, System.StringComparison.OrdinalIgnoreCase))
                {
                    // An entry with both flags false is reported as null, the same as having no
                    // entry.
                    return encryption.EncryptRequest || encryption.EncryptResponse ? encryption : null;
                }
            }

            return null;
        }

        private static string Normalize(string endpoint)
        {
            return endpoint.Trim().Trim('/');
        }

        /// <summary>
        /// Only "true" in any casing counts; values such as "1" or "yes" read as false.
        /// </summary>
        private static bool IsTrue(string value)
        {
            return value.Trim().Equals(bool.TrueString, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
