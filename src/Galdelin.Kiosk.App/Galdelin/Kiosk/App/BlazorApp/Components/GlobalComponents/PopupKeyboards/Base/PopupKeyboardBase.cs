/*
 * Shared base for the popup keyboards. After the first render it fills the header and label from
 * the attached input and may preload the popup's own input. Each exit action closes the keyboard,
 * then raises the matching model callback.
 */
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;

public class PopupKeyboardBase<TKeyboardModel> : PopupKeyboardComponent where TKeyboardModel : BaseKeyboardModel
{
    [Inject] public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    [Parameter] public TKeyboardModel Model { get; set; }

    /// <summary>
    /// Null when the context is not injected. The popups read the payment from here, not from the
    /// model's ClienveldeNix.
    /// </summary>
    protected IClienveldeNix Payment => ClienveldeNixsContext?.CurrentItem;
    public string HeaderMessage { get; set; }
    public string LabelMessage { get; set; }

    public BaseInput AttachedInput => Model.Input as BaseInput;

    public virtual BaseInput Input { get; protected set; }
    public bool InputComplete { get; set; }
    protected virtual bool IsNextButtonDisabled => !InputComplete;

    #region Overrides of ComponentBase

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var attachedInput = AttachedInput;
            var header = attachedInput.Tag.ForceDefaultIfIsNullOrEmpty(string.Empty);
            
            // An all-digit tag is treated as a translation key and replaced through
            // LanguageContext. Other tags are shown as written.
            if (!string.IsNullOrEmpty(header) && header.All(char.IsDigit))
            {
                header = LanguageContext.Translate(header);
            }

            HeaderMessage = header.ToUpper();
            // The label candidate adds a colon: "Amount" gives "Amount:", while "Amount: " stays
            // as is since TrimEnd exposes the colon. It uses header before uppercasing, so the
            // label keeps its case.
            LabelMessage = attachedInput.LabelText.ForceDefaultIfIsNullOrEmpty(!string.IsNullOrEmpty(header) ? $"{header}{(header.TrimEnd().EndsWith(":") ? string.Empty : ":")}" : string.Empty);

            if (attachedInput.SetValueOnOpen)
            {
                // Only possible after the first render, because Input is set by the child's
                // reference capture.
                await Input?.SetContent(attachedInput.Content).InvokeNullable(null);
            }

            // Header and label were set after rendering, so another render is needed to show them.
            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    #endregion

    public override async Task OnTimeout()
    {
        await base.OnTimeout();
    }

    public virtual async Task OnBack()
    {
        UIManager.CloseKeyboard();

            await Model?.OnBack.SafeInvokeAsync();
    }

    public virtual async Task OnClose()
    {
        UIManager.CloseKeyboard();

        await Model?.OnClose.SafeInvokeAsync();
    }

    public virtual async Task OnNext()
    {
        UIManager.CloseKeyboard();

        await Model?.OnNext.SafeInvokeAsync();
    }
}
