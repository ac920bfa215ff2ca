/*
 * Account-number entry page: the markup binds a RegexInput to the masks in InputParamData and to
 * the same InputMediator that drives the NumberKeyboard, so keypad presses reach the field through
 * the mediator rather than directly. The input's two-way IsComplete binding writes InputComplete,
 * which enables the Next button.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using AutoMapper;
using Galdelin.Kiosk.Interfaces.DB;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Middleware.AccountEnter;

[Layout(typeof(Layout.ServicePageLayout))]
[Route("/MiddlewarePages/AccountEnter")]
public partial class AccountEnterPage : PageBase
{
    [Inject] public IInputMediator InputMediator { get; set; }
    [Inject] public IDBServices DBServices { get; set; }
    [Inject] public IButtonsRepository ButtonsRepository { get; set; }
    [Inject] public IMapper Mapper { get; set; }
    protected RegexInput Input { get; set; }
    public bool InputComplete { get; set; }
    /// <summary>
    /// Next stays disabled until the bound RegexInput reports its complete mask as satisfied.
    /// </summary>
    protected override bool IsNextButtonDisabled => !InputComplete;
    public async Task OnBack()
    {
        // UIManager.NavigateBack is handed to InvokeNullable on the page's OnBackAction; if
        // PageParamsBase is null, the null-coalescing yields a completed task, so Back then does
        // nothing.
        await (PageParamsBase?.OnBackAction.InvokeNullable(UIManager.NavigateBack) ?? Task.CompletedTask);
    }
}
