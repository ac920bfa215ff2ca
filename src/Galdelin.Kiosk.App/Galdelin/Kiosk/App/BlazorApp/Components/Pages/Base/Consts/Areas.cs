/*
 * Names the UI areas that pages refer to. VerificationsAreas groups the three verification-related
 * names so membership can be checked in one array.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base.Consts;

public static class Areas
{
    public const string Common = "Common";

    public const string Verification = "Verification";

    public const string PhoneNumberVerification = "PhoneNumberVerification";

    public const string FullNameConfirm = "FullNameConfirm";

    public static readonly string[] VerificationsAreas = [
        PhoneNumberVerification,
        Verification,
        FullNameConfirm];
}
