/*
 * Declares document types and the methods used to verify a customer, both as plain enums whose
 * numbers are partly fixed by explicit values.
 */
namespace Garvifen.BusinessObjects.Verification
{
    public enum DiiaDocumentType
    {
        InternalPassport =1,
        ExternalPassport
    }
    public enum VerificationType
    {
        None = 0,
        PersonalArea,
        TasVerification,
        Otp,
        Ubki,
        Diia,
        External,
        ManualPayee,
        AlfaBank,
        Provider,
        ManualRecipient,
        SportBankVerification,
        /// <summary>
        /// 12 is skipped here; members from Nfc onward count up to 24, and Manual jumps to 26,
        /// leaving 25 unused.
        /// </summary>
        Nfc = 13,
        ExternalRecipient,
        IziBank,
        ProviderPayer,
        MonoVerificationWithRaisingLimit,
        MonoVerificationWithoutRaisingLimit,
        TelriRenVerification,
        NfcWithoutRaisingLimit,
        MonoQuestionnaireVerification,
        VostokBank,
        DiiaWithoutRaisingLimit,
        NCQuestionnaire,
        Manual = 26
    }
}
