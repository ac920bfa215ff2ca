/*
 * Stores and reads typed values in a request's Options by string key, including a boolean flag
 * that marks a request to skip auth handling. A null request is tolerated: setters do nothing and
 * readers return false.
 */
namespace Galdelin.Kiosk.Integration.Api.Extensions
{
    public static class HttpRequestOptionsExtensions
    {
        public static void SetOptionValue<TValue>(this HttpRequestMessage requestMessage, string key, TValue value)
        {
            requestMessage?.Options.Set(new HttpRequestOptionsKey<TValue>(key), value);
        }

        public static bool HasOption<TValue>(this HttpRequestMessage requestMessage, string key)
        {
            // A lookup needs the same key and TValue that were used when setting; a value stored
            // under another type reads as absent.
            return requestMessage?.Options.TryGetValue(new HttpRequestOptionsKey<TValue>(key), out TValue _) ?? false;
        }

        public static bool TryGetOption<TValue>(this HttpRequestMessage requestMessage, string key, out TValue value)
        {
            value = default;

            return requestMessage?.Options.TryGetValue(new HttpRequestOptionsKey<TValue>(key), out value) ?? false;
        }

        public static void SetIgnoreAuth(this HttpRequestMessage requestMessage)
        {
            requestMessage?.Options.Set(new HttpRequestOptionsKey<bool>("IgnoreAuthRequestHandler"), true);
        }

        public static bool IgnoreAuth(this HttpRequestMessage requestMessage)
        {
            return requestMessage.TryGetOption<bool>("IgnoreAuthRequestHandler", out var value) && value;
        }
    }
}
