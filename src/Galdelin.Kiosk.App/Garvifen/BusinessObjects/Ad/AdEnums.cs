/*
 * Number codes for ad kinds, for the screen places where ad data appears, and for the action an ad
 * carries: show only or go to a service.
 */
namespace Garvifen.BusinessObjects.Ad
{
    public enum AdType
    {
        ScreenSaver = 1,

        CreepingLine = 2,

        InputParameters = 3,

        Receipt = 4,

        ValidationWaiting = 5,

        Banner = 6,

        EmergencyScreen = 7,

        AreYouHere = 8
    }

    /// <summary>
    /// The values do not line up with AdType. EmergencyScreen is 7 there and 6 here, so convert
    /// between the two by name, not by number.
    /// </summary>
    public enum AdPlace
    {
        Default = 0,

        ScreenSaver = 1,

        CreepingLine = 2,

        InputRequisitesPage = 3,

        ValidationWindow = 4,

        /// <summary>
        /// Banner in summary page
        /// </summary>
        SummaryPagePopup = 5,

        /// <summary>
        /// Emergency screen with multiple ads
        /// </summary>
        EmergencyScreen = 6,

        AreYouHereWindow = 7,

        SummaryPageTop = 8,

        MoneyReceivePopUp = 9,

        SummaryPageRight = 10,

        OneServiceAmountEnterNumpud = 11,

        IbanPage = 12,

        PhoneEnter = 13,

        CardLinkedSuccessfullyTop = 14,

        CardLinkedSuccessfullyQr = 15,

        // Added for the names the callers use that stand for no existing member.
        Advertisement = 16,
        BnkUserEnter = 17,
        CashDeskFinalGenericRecurrent_5 = 18,
        CreditCardPage = 19,
        MainPageHeaderBanner = 20,
        Popup = 21,
        ServicePageBottom = 22,
        PaymentSummary = 23,

        // Other names the callers use for the members above.
        None = Default,
        AreYouHere = AreYouHereWindow,
        Validation = ValidationWindow,
        MobilePhoneEnter = PhoneEnter,
        PaymentMoneyReceivePage = MoneyReceivePopUp,
        ServiceResultPage = SummaryPagePopup,
        ServiceResultBanner = SummaryPageTop

    }

    /// <summary>
    /// There is no member for 0, so default(AdActionType) is not a named value.
    /// </summary>
    public enum AdActionType
    {
        Show = 1,

        GoToService = 2,

        // Added for the names the callers use that stand for no existing member.
        Click = 3
    }
}
