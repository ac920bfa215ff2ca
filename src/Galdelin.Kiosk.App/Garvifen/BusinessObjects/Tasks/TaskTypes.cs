/*
 * Background task kinds numbered one through ten in declaration order; zero matches none of them.
 */
namespace Garvifen.BusinessObjects.Tasks
{
    public enum TaskTypes
    {
        SendUsersPlat = 1,
        SendKiosksPlat,
        SendPaymentsPhenix,
        SendPaymentsCityPay,
        SendKiosksBnk,
        SendKiosksFlashPay,
        SendMerchantsFlashPay,
        SendPaymentsFlashPay,
        SendKiosksPayPong,
        SendKiosksWebMoney
    }
}
