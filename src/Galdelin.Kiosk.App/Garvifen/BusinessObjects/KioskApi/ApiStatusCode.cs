/*
 * Result codes returned by the kiosk API: 0 for an undefined error, 100 for success, 201 to 208
 * for user and verification outcomes, and 400 and higher for request, server and data-check
 * failures.
 */
namespace Garvifen.BusinessObjects.KioskApi
{
    /// <summary>
    /// Success is 100, not 0. default(ApiStatusCode) is UndefinedError, so an unset code reads as a
    /// failure. The order of members has no effect on their values, so BadRequestData stays 400
    /// even though it is listed after 404.
    /// </summary>
    public enum ApiStatusCode : int
    {
        /// <summary>
        /// Internal Error
        /// </summary>
        UndefinedError = 0,

        /// <summary>
        /// Ok
        /// </summary>
        Ok = 100,

        /// <summary>
        /// Exists
        /// </summary>
        UserExists = 201,

        /// <summary>
        /// Not exists
        /// </summary>
        UserNotExists = 202,

        /// <summary>
        /// Wrong password
        /// </summary>
        WrongPassword = 203,

        /// <summary>
        /// Wrong verification code
        /// </summary>
        BadVerificationCode = 204,

        /// <summary>
        /// Bad mobile phone number
        /// </summary>
        BadAuthenticationData = 205,

        /// <summary>
        /// Operation is not allowed
        /// </summary>
        OperationNotAllowed = 206,

        /// <summary>
        /// User session not found
        /// </summary>
        UserSessionNotFound = 207,

        /// <summary>
        /// User must do the verification
        /// </summary>
        UserVerificationIsRequired = 208,


        /// <summary>
        /// Unauthorized
        /// </summary>
        AuthenticationFailed = 401,

        /// <summary>
        /// Invalid terminal time 
        /// </summary>
        InvalidKioskTime = 402,

        /// <summary>
        /// Not found
        /// </summary>
        NotFound = 404,

        /// <summary>
        /// Bad request's data
        /// </summary>
        BadRequestData = 400,

        InternalServerError = 500,

        //доступ к данным запрошен по списку, не соответствующему нашему
        CheckFinmonByList = 600,

        /// <summary>
        /// These values fall outside HTTP status meanings despite the HTTP-like numbers above them.
        /// </summary>
        VerificationDataDoesNotMatch = 700,
        DocumentsNotFound = 800,

        // Added for the names the callers use that stand for no existing member.
        EmptyResult = 900,
        ObjectFoundInOurLocalDb = 901,
        CheckRestrictionsCanPay = 902,
        CheckRestrictionsRestrictionOrError = 903,
        NotFoundOrContractIsBlocked = 904,
        ObjectIsInBlacklist = 905,
        LockForChangeExpressColumn_AnotherClientDoingTheSameAction = 906,
        ValidationFailed = 907,
        BusinessLogicInterrupted = 908,

        // Other names the callers use for the members above.
        Success = Ok,
        IncorrectRequestStructure = BadRequestData,
        ForbiddenKioskApi = AuthenticationFailed,
        NotFoundApi = NotFound,
        ServerApiError = InternalServerError
    }
}
