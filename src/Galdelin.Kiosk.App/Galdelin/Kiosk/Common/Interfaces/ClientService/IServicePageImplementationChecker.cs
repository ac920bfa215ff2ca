/*
 * Returns a yes or no answer for an entry page string, the type exposed by
 * IClientService.EntryPage and IClienveldeNix.EntryPage.
 */
namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IServicePageImplementationChecker
{
    bool CheckPage(string entryPage);
}
