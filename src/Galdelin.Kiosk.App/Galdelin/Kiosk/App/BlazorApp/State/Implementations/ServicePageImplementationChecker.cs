/*
 * Reports whether an entry page is one of the pages listed in the interface's BlazorPages set.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations;

public class ServicePageImplementationChecker : IServicePageImplementationChecker
{
    public bool CheckPage(string entryPage)
    {
        return Controls.Consts.Pages.BlazorPages.Contains(entryPage);
    }
}
