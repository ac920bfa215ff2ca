/*
 * Page where the customer enters a date of birth on a number keyboard. The date input binds to a
 * payment variable and reports completion, which enables Next. Back removes that variable while
 * the date is incomplete, then runs a supplied back action or navigates back. Next logs the entry
 * and runs the first handler found: a supplied next action, an action popped from the global
 * variables, or requisite validation.
 */
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Date;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Generic.DateOfBirthEnter;

[Layout(typeof(ServicePageLayout))]
public partial class DateOfBirthEnterPage
{
    [Inject]
    public IInputMediator InputMediator { get; set; }

    [Parameter]
    public bool InputComplete { get; set; }

    [Parameter]
    public EventCallback<bool> IsInputCompleteChanged { get; set; }

    protected DateInput DateInput { get; set; }

    protected override bool IsNextButtonDisabled => !InputComplete;
    protected string BindPropertyName { get; private set; }

    protected override void OnInitialized()
    {
        // A variable named date_of_birth can supply a different property name to bind to;
        // otherwise date_of_birth itself is used.
        BindPropertyName = ClienveldeNix.TryGetVariable<string>("date_of_birth", out var name)
                               ? name
                               : "date_of_birth";
        base.OnInitialized();
    }

    protected Task OnBack()
    {
        // Next is disabled exactly when the date is incomplete, so a partial entry is removed from
        // ClienveldeNix before leaving.
        if (IsNextButtonDisabled)
        {
            ClienveldeNix.Remove(BindPropertyName);
        }
        if (OnBackAction is not null)
        {
            return OnBackAction?.Invoke();
        }

        UIManager.NavigateBack();

        return Task.CompletedTask;
    }

    protected Task OnNext()
    {
        Logger.LogInformation("Клієнт ввів дату нродження " + DateInput?.Content + ")");
        if (OnNextAction is not null)
        {
            return OnNextAction?.Invoke();
        }

        // A stored follow-up action takes the place of validation.
        if (ClienveldeNixsContext.GlobalVariables.TryPopVariable<Func<Task>>("AfterDateOfBirthEnterAction", out var result))
        {
            return result();
        }

        RequisitesValidator.BeginValidate();
        return Task.CompletedTask;
    }
}
