/*
 * Backs a popup showing the current payment's sum, commission and total, which are computed by the
 * communal helper each time they are read. Initialization chooses the mode. When the payment
 * converts to client services and has a chosen utility with a nonzero service id, the markup lists
 * services with paging buttons. Otherwise it shows pay-sum ranges and commissions. Close and Back
 * end the popup through different paths.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CommissionGrid;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetailsList;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaySumRange;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.ComnunalCommission;

public class ComnunalCommissionPopupModel : BasePopupModel
{
    public CommunalInfo CommunalInfo { get; set; }
}
public partial class ComnunalCommissionPopup : PopupBase<ComnunalCommissionPopupModel>
{
    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    public decimal TotalPaySumWithoutCommission => CommunalUtilityHelper.GetPaySumForCommunal(ClienveldeNix);

    public decimal TotalPaySum => CommunalUtilityHelper.GetPaySumWithCommissionForCommunal(ClienveldeNix);

    public decimal TotalCommissionSum => CommunalUtilityHelper.GetTotalCommissionSumForCommunal(ClienveldeNix);

    public bool ConvertToClientServices { get; set; }
    /// <summary>
    /// This is read from the context on every access, so the totals follow whichever payment is
    /// current.
    /// </summary>
    public IClienveldeNix ClienveldeNix => ClienveldeNixsContext?.CurrentItem;

    private async Task Close()
    {
        // Passes true when closing the dialog window. Awaiting the completed task only keeps the
        // method async.
        UIManager.CloseDialogWindow(true);
        await Task.CompletedTask;
    }

    /// <summary>
    /// The DetailsDisplayer sets this through two-way binding in the markup. It stays null until
    /// then, and the markup checks for that before showing the paging buttons.
    /// </summary>
    public PagingItems<ServiceItem> PagingService { get; set; }

    private async Task PagingNext()
    {
        await PagingService.NextCommand.Execute.InvokeAsync();
    }
    public async Task PagingPrevious()
    {
        await PagingService.PreviousCommand.Execute.InvokeAsync();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Each "== true" turns a missing context or utility list into false. If conversion is on
        // but the only chosen utility has ServiceId 0, the result is false.
        ConvertToClientServices = ClienveldeNix.CommunalInfoContext?.ConvertToClientServices == true
								  && ClienveldeNix.CommunalInfoContext?.CommunalUtilities?.Any(x=>x.UtilityToPay && x.ServiceId != 0) == true;
    }

    private async Task OnBack()
    {
        await OnClose();
    }
}
