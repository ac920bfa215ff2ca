/*
 * Reading the processing server's replies. ReadJsonAsync throws StatusCodeException for a status
 * outside 2xx (with the body as message), and otherwise reads the body with Newtonsoft.Json, which
 * honours the JsonProperty names of the business objects (ShortToken's "token" and ".expires").
 * ReadKioskApiResultJsonAsync reads a typed reply that carries a ResponseCode: success gives Data,
 * an ErrorResponse gives ErrorInfo. ArchiveObject packs an object in the archived ("Zip") form, and
 * ReadArchiveAsync reads a reply in that form (a JSON base64 byte array) back into the object, and
 * ExtractObject unpacks such an array already read.
 */
using System.Net;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galdelin.Kiosk.Integration.Api.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        public static async Task<T> ReadJsonAsync<T>(this HttpResponseMessage response, CancellationToken token = default)
        {
            var content = await response.Content.ReadAsStringAsync(token);
            if (!response.IsSuccessStatusCode)
            {
                throw new StatusCodeException(response.StatusCode, content);
            }

            return string.IsNullOrEmpty(content) ? default : JsonConvert.DeserializeObject<T>(content);
        }

        public static async Task<KioskApiResult<T>> ReadKioskApiResultJsonAsync<T>(this HttpResponseMessage response, CancellationToken cancellationToken = default)
            where T : BaseApiResponse
        {
            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            JObject json;
            try
            {
                json = JObject.Parse(content);
            }
            catch (JsonReaderException)
            {
                throw new ServerCommunicationException(content, response.StatusCode);
            }

            if (json.Value<int?>(nameof(BaseApiResponse.ResponseCode)) == (int)ApiStatusCode.Ok)
            {
                return await response.GetKioskApiResultAsync(json.ToObject<T>(), cancellationToken);
            }

            var error = json.ToObject<ErrorResponse>();
            return new KioskApiResult<T>(await response.GetBaseKioskApiResultAsync(error, cancellationToken));
        }

        public static async Task<T> ReadArchiveAsync<T>(this HttpResponseMessage response, CancellationToken token = default)
        {
            var bytes = await response.ReadJsonAsync<byte[]>(token);
            return bytes == null ? default : ArchiverSerializer.ExtractObject<T>(bytes);
        }

        public static byte[] ArchiveObject<T>(this T value) => ArchiverSerializer.ArchiveObject(value);

        public static T ExtractObject<T>(this byte[] archive) => ArchiverSerializer.ExtractObject<T>(archive);
    }
}
