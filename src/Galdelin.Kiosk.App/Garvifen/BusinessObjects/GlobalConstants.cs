/*
 * Defines named string constants used across the program, so that all code referring to the same
 * entry shares one spelling. Most values equal their constant names, but a few carry a dotted
 * prefix or different casing, so the value, not the constant name, is what must match elsewhere.
 * Because these are const, their values are copied into each referencing assembly when it is
 * compiled, so a changed value takes effect there only after that assembly is rebuilt. The set at
 * the end groups the names tied to client identification.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects
{
    public class GlobalConstants
    {
        /// <summary>
        /// These three values and RequireOnlineValidation's carry a dotted prefix;
        /// RequireOnlineValidation's value adds a prefix that its constant name lacks.
        /// </summary>
        public const string VerificationInitialPage = "Verification.InitialPage";
        public const string VerificationSuccessPageOverride = "Verification.SuccessPageOverride";
        public const string ClientServiceUserMoneyInput = "ClientService.UserMoneyInput";
        public const string RequireOnlineValidation = "ClientService.RequireOnlineValidation";
        public const string RequireProcessingAgreement = "RequireProcessingAgreement";
        public const string NeedLoadValidationPage = "NeedLoadValidationPage";
        public const string NeedShowDetailsOnSmsPage = "NeedShowDetailsOnSmsPage";
        public const string NeedSetLastCommandsOnPreviousPage = "NeedSetLastCommandsOnPreviousPage";
        public const string DoNotCloseKioskLock = "DoNotCloseKioskLock";
        public const string IsMultiService = "IsMultiService";
        public const string IdentificationOfClientWithAnExceededLimit = "IdentificationOfClientWithAnExceededLimit";
        public const string FinTelNumberEntered = "FinTelNumberEntered";
        public const string ValidationForCommunalChangeService = "ValidationForCommunalChangeService";
        public const string PageNextAction = "PageNextAction";
        public const string ServiceSourceStatistic = "ServiceSourceStatistic";
        public const string ServiceSourceStatisticButtonId = "ServiceSourceStatisticButtonId";
        public const string ServiceSourceStatisticGroupId = "ServiceSourceStatisticGroupId";
        public const string OnlyOneBillForChange = "OnlyOneBillForChange";
        public const string SkipMultiplyServicesPageProceed = "SkipMultiplyServicesPageProceed";
        public const string InProcessIdentificationForChangeService = "InProcessIdentificationForChangeService";
        public const string ContainsChangedOrdersProducts = "ContainsChangedOrdersProducts";
        public const string CommunalSelectValuePageTemplateHistory = "CommunalSelectValuePageTemplateHistory";
        /// <summary>
        /// The only value written in lowercase with underscores, so it does not match its constant
        /// name.
        /// </summary>
        public const string VerificationRequired = "verification_required";
        public const string PaySumToSetAfterVerification = "PaySumToSetAfterVerification";
        public const string PaymentBatchInContext = "PaymentBatchInContext";
        public const string PaymentBatchNotFoundServices = "PaymentBatchNotFoundServices";
        public const string PaymentBatchNotSelectedServices = "PaymentBatchNotSelectedServices";
        public const string IsBackProcess = "IsBackProcess";
        public const string PaymentBatchValidated = "PaymentBatchValidated";
        public const string MainPayId = "MainPayId";
        public const string PrinveldeNixsModel = "PrinveldeNixsModel";
        public const string IsReceiptsPrinted = "IsReceiptsPrinted";
        public const string ActionAfterClientIdentification = "ActionAfterClientIdentification";
        public const string SkipFamilnyjAfterVerification = "SkipFamilnyjAfterVerification";
        public const string ClientName = "ClientName";
        public const string AfterVerifictionValidateAction = "AfterVerifictionValidateAction";
        public const string LastValidationResponseData = "LastValidationResponseData";
        /// <summary>
        /// These four constants are also members of ClientIdentificationVariables below.
        /// </summary>
        public const string ForceCnsMethodUsed = "ForceCnsMethodUsed";
        public const string CallCnsUsed = "CallCnsUsed";
        public const string CallYourselfUsed = "CallYourselfUsed";
        public const string TelegramCnsUsed = "TelegramCnsUsed";
        public const string SkipPageWhenReadingBarcode = "SkipPageWhenReadingBarcode";
        public const string ValidationFailedAction = "ValidationFailedAction";
        public const string AfterDateOfBirthEnterAction = "AfterDateOfBirthEnterAction";
        public const string AutoMoneyInputUsed = "AutoMoneyInputUsed";
        public const string CommunalValidated = "CommunalValidated";

        /// <summary>
        /// Built from four of the constants plus two literal names, so changing one of those
        /// constant values changes the set with it. HashSet&lt;string&gt; matches ordinally and
        /// case-sensitively by default, so lookups must use the exact case.
        /// </summary>
        public static readonly HashSet<string> ClientIdentificationVariables =
        [
            "try_send_telegram_code",
            ForceCnsMethodUsed,
            CallCnsUsed,
            CallYourselfUsed,
            TelegramCnsUsed,
            "CodeSender"
        ];
    }
}
