/*
 * JSON request bodies. Create hands on to System.Net.Http.Json.JsonContent; CreateJsonContent is
 * the same as an extension, for a body built first (for example an archived byte array, which
 * goes out as a base64 JSON string).
 */
namespace Galdelin.Kiosk.Integration.Api.Extensions
{
    public static class JsonContent
    {
        public static System.Net.Http.Json.JsonContent Create<T>(T value) =>
            System.Net.Http.Json.JsonContent.Create(value);

        public static System.Net.Http.Json.JsonContent CreateJsonContent<T>(this T value) => Create(value);
    }
}
