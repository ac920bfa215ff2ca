/*
 * Carries the popup's texts as pairs: each Uid is passed to the translator, and the matching
 * string is used as its default value.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ІncorrectСode
{
    public class ІncorrectСodeModel : Base.BasePopupModel
    {

        public int UidHeader { get; set; }
        public string Header { get; set; }

        public int UidMessage { get; set; }
        public string Message { get; set; }
    }
}
