/*
 * Keeps the payments receiver's list of receipt printers and renders one PrinterDevice card per
 * printer. It subscribes to the receiver's Printers value, and whenever that value changes it
 * reads the list again and asks for a re-render through InvokeOnUiAsync.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Galdelin.Kiosk.App.BlazorApp.Components.Base;
    using Galdelin.Kiosk.Common;
    using global::Interfaces.Printers;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;

    /// <summary>
    /// Represents a list of printer devices.
    /// </summary>
    public class PrinterDevicesList : BaseComponent
    {
        /// <summary>
        /// Gets or sets the payments receiver.
        /// </summary>
        [Inject]
        public IPaymentsReceiver PaymentsReceiver { get; set; } = null!;

        /// <summary>
        /// Gets or sets the list of printers.
        /// </summary>
        public List<IPrinter> Printers { get; set; } = new List<IPrinter>();

        /// <summary>
        /// OnInitialized lifecycle event handler.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            
            this.SubscribeState<List<IPrinter>>(
                this.PaymentsReceiver,
                () => this.PaymentsReceiver.Printers,
                this.OnPrintersUpdated);
        }

        /// <summary>
        /// OnFirstRenderAsync lifecycle event handler.
        /// </summary>
        protected override async Task OnFirstRenderAsync()
        {
            await base.OnFirstRenderAsync();
            // The list is first filled only after the first render, so that render shows an empty
            // container from the initial empty list.
            this.UpdatePrinters();
        }

        /// <summary>
        /// Updates the list of printers.
        /// </summary>
        protected void UpdatePrinters()
        {
            this.Printers = this.PaymentsReceiver.Printers;
            this.InvokeOnUiAsync(this.StateHasChangedSafe);
        }

        private void OnPrintersUpdated(List<IPrinter> printers)
        {
            // The list passed in is ignored, and UpdatePrinters reads PaymentsReceiver.Printers
            // again.
            this.UpdatePrinters();
        }

        /// <summary>
        /// Builds the markup of the printer list.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "printer-devices");

            foreach (var printer in this.Printers)
            {
                // Every card uses sequence numbers 2 and 3, so on re-render Blazor matches
                // existing cards to printers by their position in the list.
                builder.OpenComponent<PrinterDevice>(2);
                builder.AddComponentParameter(3, "Printer", printer);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
