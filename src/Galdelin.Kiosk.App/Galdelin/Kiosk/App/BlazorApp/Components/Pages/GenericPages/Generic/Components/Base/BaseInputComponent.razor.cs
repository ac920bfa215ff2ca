/*
 * Base for generic-page input components. It is a RegexInputs BaseInput component whose Input
 * parameter is a page model deriving from the GenericPages BaseInput type, which has the same
 * short name. It re-renders when the model reports ShowInput or IsInputComplete, and it exposes
 * whether the field counts as filled.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using System.ComponentModel;
using BaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
public class BaseInputComponent<T> : BaseInput
    where T : Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs.BaseInput
{
    [Inject] public ILanguageContext LanguageContext { get; set; }
    [Parameter] public T Input { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        if (Input != null)
        {
            Subscribe(Input, OnSourceUpdated);
        }
    }

    private void OnSourceUpdated(INotifyPropertyChanged source, PropertyChangedEventArgs args)
    {
        if (args.PropertyName is nameof(Input.ShowInput) or nameof(Input.IsInputComplete))
        {
            StateHasChangedOnUi();
        }
    }

    /// <summary>
    /// A value that is present but still incomplete, such as a counter with only one reading, is
    /// not filled and gets no complete-input class.
    /// </summary>
    protected bool IsFilled => Input != null && Input.HasValue && Input.IsInputComplete;

    protected string FilledCssClass => IsFilled ? "complete-input" : string.Empty;

    protected string TryTranslate(string uid)
    {
        return LanguageContext.Translate(uid, uid);
    }
}
