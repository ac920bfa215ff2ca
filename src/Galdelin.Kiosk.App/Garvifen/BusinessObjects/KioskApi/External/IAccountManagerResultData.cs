/*
 * The payload an account-manager action returns next to its status code; each action's result type
 * implements it.
 */
namespace Garvifen.BusinessObjects.KioskApi.External;

public interface IAccountManagerResultData
{
}
