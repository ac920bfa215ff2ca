/*
 * Exposes a single operation that reloads the payment method type mapping data.
 */
namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IPaymentMethodTypeManager
{
    void RefreshMappingData();
}
