/*
 * Carries the select keypad's service list and a callback that Next invokes with either a chosen
 * service item or the typed content.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.NumSelect
{
    public class NumKeyboardSelectModel : BaseKeyboardModel
    {
        public EventCallback<object> OnNextCallback { get; set; }

        public GenericServiceItems GenericServiceItems { get; set; }
    }
}
