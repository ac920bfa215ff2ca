/*
 * Supplies agreement HTML, a fragment list and a pay-systems string, extending ILoader.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Interfaces;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;

public interface IUserAgreementProvider : ILoader
{
    string GetAgreementHtml();
    List<Fragment> GetFragments();
    string GetPaySystems();
}
