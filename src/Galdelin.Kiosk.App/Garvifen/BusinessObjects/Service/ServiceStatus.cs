/*
 * Statuses a service can have; Active is zero and the default.
 */
using Garvifen.BusinessObjects.Service;
namespace Garvifen.BusinessObjects.Service
{
    public enum ServiceStatus
    {
        Active,
        Disabled,
        PrinterNotWorking,
        ExceededExpirationDate
    }
}
