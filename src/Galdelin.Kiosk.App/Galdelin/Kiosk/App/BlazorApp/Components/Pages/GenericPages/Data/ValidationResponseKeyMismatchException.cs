/*
 * Exception whose message shows the key received from validation and every page key, joined with
 * semicolons.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;

public class ValidationResponseKeyMismatchException(string receivedKey, string[] existedKeys) : Exception(
    $"Key received from validation does not match any in collection. " +
    $"Received Key = {receivedKey}, Page keys: {string.Join("; ", existedKeys)}");
