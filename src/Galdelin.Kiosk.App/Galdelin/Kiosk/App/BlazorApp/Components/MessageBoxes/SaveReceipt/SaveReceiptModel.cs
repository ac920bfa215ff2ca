/*
 * Holds a main payment id and an optional batch id on top of BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SaveReceipt
{
    public class SaveReceiptModel : BasePopupModel
    {
        public long MainPayId { get; set; }
        public int? BatchId { get; set; }
    }
}
