/*
 * Declares a single parameterless WarmUp call for work run at startup.
 */
namespace Galdelin.Kiosk.Processing.CashDeskGateway;

public interface IStartupWarmup
{
    void WarmUp();
}
