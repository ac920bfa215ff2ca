/*
 * Runs pre-checks before the router moves on; most checks receive Func<Task> callbacks for their
 * outcomes, and the Try methods and some checks report through a bool.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.PageRouter.PreValidaotors;

public interface IPageRouterPreValidator
{
    Task<bool> BeforeRouterNextAsync();

    Task CheckIfNeedAccountEnter(Func<Task> noNeedAccountEnter);

    Task CheckIfNeedConfirmClientAsync(Func<Task> isVerified, Func<Task>? needVerification = null, CancellationToken token = default);

    Task<bool> CheckIfNeedConfirmFullName(Func<Task>? needConfirmFullName = null);

    Task<bool> CheckIfNeedConfirmRecipientFullName(Func<Task>? needConfirmRecipientFullName = null);

    Task CheckIfNeedEnterPayAmount(Func<Task> noNeedEnterPayAmont);

    Task CheckIfNeedEnterPhoneNumber(Func<Task> noNeedEnterPhoneNumber);

    Task LoadFinTelVerificationPage();

    /// <summary>
    /// A call with no arguments binds to the parameterless overload, because C# prefers a candidate
    /// that needs no default arguments; pass at least one argument to reach this one.
    /// </summary>
    Task LoadFinTelVerificationPage(bool pushCurrentToHistory = true, bool usePush = true);

    Task<bool> TryLoadIbanTranfersPage(IClienveldeNix variable = null);

    Task<bool> TryLoadIbanTranfersPopups(IClienveldeNix variable = null);

    Task<bool> TryLoadNeedEnterPayAmount(IClienveldeNix variable = null, Func<Task> noNeedEnterPayAmount = null);
}
