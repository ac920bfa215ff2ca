/*
 * Kinds of statistic record; numbering skips 3, so after ObjectSize = 4 the rest count on and
 * MultiServicePayment is 12.
 */
namespace Garvifen.BusinessObjects.Statistic
{
    public enum StatisticTypes
    {
        UnrecognizedBills=1,
        ValidationError,
        ObjectSize = 4,

        //ENTER SERVICE
        ServiceEnter,
        //ENTER BANNER
        BannerEnter,
        BannerDisplay,

        ReturnedBills,
        //ENTER SERVICE EX
        NewServiceEnter,

        ServiceSearch,


        //MULTI SERVICE CLICK BUTTON
        MultiServiceButton,
        //MULTI SERVICE START
        MultiServicePayment,
    }
}
