/*
 * Exposes the DisplayData of the current client payment and updates it each time the payments
 * context's current item changes. The current item is assumed to be non-null whenever it changes.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Common.Payments;
using System.Reactive.Linq;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Common
{
    [PublicAPI]
    public class ValidationFailedVM : ReactiveVM
    {
        public ReactiveProperty<string> DisplayData { get; }

        public ValidationFailedVM(IClienveldeNixsContext clienveldeNixsContext)
        {
            DisplayData = clienveldeNixsContext.Observe(o => o.CurrentItem).Select(o => o!.DisplayData)
                .ToReactiveProperty();
        }
    }
}
