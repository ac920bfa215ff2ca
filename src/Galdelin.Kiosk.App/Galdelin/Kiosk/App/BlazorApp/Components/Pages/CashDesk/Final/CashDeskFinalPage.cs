/*
 * Three checkout result pages, cancelled, error and success, each on its own route and rendering
 * CashDeskFinal with its own flags. Each builds a home command from IWindowCommands in
 * OnInitialized, before base initialization, and passes it to the shared component as HomeCommand.
 * All three turn off the are-you-here prompt and answer a payments receiver state error with true.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.Controls.Commands;

using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CashDesk.Final;

[Layout(typeof(ServicePageHederlessLayout)), Route("/CashDesk/Final/Cancelled")]
public partial class CashDeskFinalCancelledPage : PageBase
{
    [Inject]
    public IWindowCommands WindowCommands { get; set; } = default!;

    protected IButtonCommand HomeCommand { get; private set; } = default!;

    public override bool UseAreYouHere => false;

    protected override void OnInitialized()
    {
        // HomeCommand is set here because the markup reads it at render time; this page is passed
        // in.
        HomeCommand = WindowCommands.HomeCommandCreate(this);
        base.OnInitialized();
    }

    /// <summary>
    /// Returns true at once with no other handling, the same on all three pages.
    /// </summary>
    public override Task<bool> PaymentsReceiverStateError()
    {
        return Task.FromResult(true);
    }
}

[Layout(typeof(ServicePageHederlessLayout)), Route("/CashDesk/Final/Error")]
public partial class CashDeskFinalErrorPage : PageBase
{
    [Inject]
    public IWindowCommands WindowCommands { get; set; } = default!;

    protected IButtonCommand HomeCommand { get; private set; } = default!;

    public override bool UseAreYouHere => false;

    protected override void OnInitialized()
    {
        HomeCommand = WindowCommands.HomeCommandCreate(this);
        base.OnInitialized();
    }

    public override Task<bool> PaymentsReceiverStateError()
    {
        return Task.FromResult(true);
    }
}

[Layout(typeof(ServicePageHederlessLayout)), Route("/CashDesk/Final/Success")]
public partial class CashDeskFinalSuccessPage : PageBase
{
    [Inject]
    public IWindowCommands WindowCommands { get; set; } = default!;

    protected IButtonCommand HomeCommand { get; private set; } = default!;

    public override bool UseAreYouHere => false;

    protected override void OnInitialized()
    {
        HomeCommand = WindowCommands.HomeCommandCreate(this);
        base.OnInitialized();
    }

    public override Task<bool> PaymentsReceiverStateError()
    {
        return Task.FromResult(true);
    }
}
