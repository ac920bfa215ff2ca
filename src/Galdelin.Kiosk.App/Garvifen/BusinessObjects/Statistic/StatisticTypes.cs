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

        // Added for the names the callers use that stand for no existing member.
        CartSearch = 13,
        CartButtonPress = 14,
        CashPageShow = 15,

        // Other names the callers use for the members above.
        BillReturnedByValidator = ReturnedBills,
        Validations = ValidationError,
        SearchPage = ServiceSearch,
        ServiceOpen = ServiceEnter
    }
}
