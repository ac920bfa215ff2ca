/*
 * Parameter name constants whose values equal their own identifiers.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Consts
{
    public static class ComponentParams
    {
        public const string Model = nameof(Model);
        public const string OnClose = nameof(OnClose);
    }
}
