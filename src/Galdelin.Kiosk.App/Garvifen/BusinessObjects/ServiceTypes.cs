/*
 * Service kinds with explicit numbers, where 6 to 10 are unnamed and KioskApi is 11.
 */
namespace Garvifen.BusinessObjects
{
    public enum ServiceTypes
    {
        Events = 1,

        Payments = 2,

        Terminal = 3,

        Updates = 4,

        BNC = 5,

        KioskApi = 11
    }
}
