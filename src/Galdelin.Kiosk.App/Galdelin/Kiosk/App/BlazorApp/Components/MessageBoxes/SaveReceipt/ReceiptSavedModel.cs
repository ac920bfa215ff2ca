/*
 * Model type for ReceiptSaved that adds no members beyond BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SaveReceipt
{
    public class ReceiptSavedModel : BasePopupModel
    {

    }
}
