/*
 * Shows the payment-system info pop-up, loading the active payment driver list once on first
 * render into a static field that every instance shares. Close, Ok and timeout each either load
 * the default page or close the dialog, as the model's ReturnToDefaultPage decides.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces.UI;
using MediatR;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.InfoPS
{
    public partial class InfoPSPopup : Base.PopupBase<InfoPSModel>
    {
        /// <summary>
        /// Static, so once it is filled, later pop-ups reuse the value and never ask the property
        /// provider again.
        /// </summary>
        private static string _paySystems = null;

        [Inject]
        public IMediator? Mediator { get; set; }

        [Inject]
        private IKioskInfoProvider KioskInfoProvider { get; set; }

        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        [Inject]
        public SkinDataProvider SkinDataProvider { get; set; }

        protected string PaySystems => _paySystems;

        protected override async Task OnFirstRenderAsync()
        {
            await base.OnFirstRenderAsync();

            bool needStateHasChanged = false;
            // A load happens only while the cache is null or empty. Example: "A", NewLine, "B",
            // NewLine becomes "A, B, " after Replace, then "A, B" after the trim.
            if (string.IsNullOrEmpty(_paySystems)) 
            { 
                var paySystems = await KioskPropertyProvider.GetStringAsync(KioskPropertyKeys.ACTIVE_PAYMENT_DRIVERS);
                _paySystems = paySystems;
                _paySystems = _paySystems
                    .Replace(System.Environment.NewLine, ", ")?
                    .Trim(new char[] { ',', ' ' })!;

                needStateHasChanged = true;
            }

            if (needStateHasChanged)
            {
                // The first render has already drawn an empty list, so a re-render is requested to
                // show the loaded names.
                StateHasChanged();
            }
        }

        private void Close()
        {
            Model.OnClose.InvokeAsync();

            if (Model.ReturnToDefaultPage)
            {
                UIManager.LoadDefaultPage();
            }
            else
            {
                UIManager.CloseDialogWindow(Model, true);
            }
        }

        private void Ok()
        {
            Model.OnOk.InvokeAsync();

            if (Model.ReturnToDefaultPage)
            {
                UIManager.LoadDefaultPage();
            }
            else
            {
                UIManager.CloseDialogWindow(Model, true);
            }
        }

        /// <summary>
        /// With ReturnToDefaultPage set, the base timeout handling is skipped and the default page
        /// is loaded instead.
        /// </summary>
        public override Task OnTimeout()
        {
            if (Model.ReturnToDefaultPage)
            {
                UIManager.LoadDefaultPage();
                return Task.CompletedTask;
            }
            return base.OnTimeout();
        }
    }
}
