/*
 * The payment method value that the service queries read as "no payment method to leave out".
 */
namespace Galdelin.Kiosk.Data.Repository.Services;

internal enum PayMethod
{
    NoPayMethod = 0
}
