/*
 * Prepares the client payments context after the user picks several services, then chooses the
 * next page. Selected payments that the context does not yet hold are added as children of the
 * current item, and the current item is removed. The utility list read from the current item
 * beforehand is then written back under the same key. If more than one payment remains, the
 * multi-service page opens; otherwise the multi-service flag is cleared and the payment receive
 * page loads. Any exception is logged and swallowed.
 */
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Utilities;
using IUIManager = Interfaces.UI.IUIManager;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations;

public class PayCommandService : IPayCommandService
{
    private readonly ILogger<PayCommandService> _logger;
    private readonly IClienveldeNixsContext _clienveldeNixsContext;
    private readonly IAppUIManager _uIManager;
    
    /// <summary>
    /// Re-read from the context on every access, so it reflects whatever item the context treats as
    /// current at that moment.
    /// </summary>
    protected IClienveldeNix ClienveldeNix => _clienveldeNixsContext.CurrentItem;
    
    public PayCommandService(ILogger<PayCommandService> logger, 
                              IClienveldeNixsContext clienveldeNixsContext,
                              IAppUIManager uIManager)
    {
        _logger = logger;
        _clienveldeNixsContext = clienveldeNixsContext;
        _uIManager = uIManager;
    }

    public async Task LoadMultipleServicesPageAsync(ICollection<IClienveldeNix> clienveldeNixs, CancellationToken token = default)
    {
        try
        {
            if (!clienveldeNixs.HasItems())
            {
                _uIManager.ShowInfoMessageBox(1681);
                return;
            }

            // Captured before the context is changed, so the list is still available after the
            // current item is removed.
            var getData = ClienveldeNix.GetValueFor<List<Utility>>(typeof(List<Utility>).FullName!);
            var clienveldeNix = this.ClienveldeNix;

            // Skipped when the context already holds every given payment, so a second call with
            // the same collection changes nothing.
            if (!clienveldeNixs.Where(cs => cs.IsUserSelected).All(x => _clienveldeNixsContext.ContainsVariable(x)))
            {
                // Only payments the user selected are added; unselected ones in the collection are
                // left out.
                foreach (var pr in clienveldeNixs.Where(cs => cs.IsUserSelected))
                {
                    if (!_clienveldeNixsContext.ContainsVariable(pr))
                    {
                        pr.ParentService = clienveldeNix;
                        _clienveldeNixsContext.Add(pr);
                    }
                }

                _clienveldeNixsContext.Remove(clienveldeNix);
                // ClienveldeNix is read again here, after the Remove, so the list is written to
                // whichever item the context now reports as current.
                ClienveldeNix.Update(typeof(List<Utility>).FullName!, getData, VariableType.LocalCollection);
            }
            
            // The count is taken after the additions and removal above, so it reflects the final
            // set of payments.
            if (_clienveldeNixsContext.ClienveldeNixs.Count > 1)
            {
                _uIManager.LoadMultipleServicesPage(true);
            }
            else
            {
                _clienveldeNixsContext.IsMultiService = false;
                await _uIManager.LoadPaymentReceivePageAsync();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }
    
}
