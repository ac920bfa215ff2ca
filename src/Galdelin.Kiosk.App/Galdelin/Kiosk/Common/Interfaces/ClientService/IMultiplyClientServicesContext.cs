/*
 * The services shown when several payments are made together.
 */
namespace Galdelin.Kiosk.Common.Interfaces.ClientService
{
    public interface IMultiplyClientServicesContext : IClientServicesContext
    {
    }
}
