/*
 * The display state (group, page, selection) of the services shown when several payments are made
 * together.
 */
namespace Galdelin.Kiosk.Common.Interfaces.ClientService
{
    public interface IMultiplyClientServicesDisplayContext : IClientServicesDisplayContext
    {
    }
}
