/*
 * Starts requisite validation of the current client payment as soon as the page is created and
 * cancels it when the page is disposed.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Common.Payments;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Common
{
    [PublicAPI]
    public class ValidationVM : ReactiveVM
    {
        private readonly IRequisitesValidator _requisitesValidator;
        private readonly IClienveldeNixsContext _clienveldeNixsContext;

        public ValidationVM(IRequisitesValidator requisitesValidator, IClienveldeNixsContext clienveldeNixsContext)
        {
            _requisitesValidator = requisitesValidator;
            _clienveldeNixsContext = clienveldeNixsContext;
        }

        public override async Task OnCreatedAsync()
        {
            var clienveldeNix = _clienveldeNixsContext.CurrentItem;
            // Creation finishes only after validation completes, and the current item must be set
            // before this page opens. ModelDisposedToken ends the validation if the model goes
            // away.
            await _requisitesValidator.ValidateAsync(clienveldeNix!, ModelDisposedToken);
            await base.OnCreatedAsync();
        }

        public override void Dispose()
        {
            // Stops an in-flight validation when the customer leaves the page before it finishes.
            _requisitesValidator.Cancel();
            base.Dispose();
        }
    }
}
