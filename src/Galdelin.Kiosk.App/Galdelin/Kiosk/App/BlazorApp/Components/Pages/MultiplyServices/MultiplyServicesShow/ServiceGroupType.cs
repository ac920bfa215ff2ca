/*
 * Kinds of service groups the cart's catalogue page names; it asks only whether the current group
 * is the bank one (IsBankCategory), which nothing reads.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MultiplyServices.MultiplyServicesShow;

[Obsolete("Groups are the server's; no group id stands for a kind.")]
public enum ServiceGroupType
{
    Bank
}
