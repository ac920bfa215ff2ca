/*
 * Fetches the payment methods allowed for a POS terminal serial and stores them; the result is
 * the number of methods written.
 */
namespace Galdelin.Kiosk.Processing.Domain.Features;

public interface IUpdatePaymentMethodsDomainCommand : IDomainCommand<int, string>
{
}
