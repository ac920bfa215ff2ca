/*
 * Collects the string codes for online validation requests as constants, so senders and handlers
 * share one spelling. Types groups the three generic property requests, and
 * RequiredValidationRequestTypes lists the codes for which express_code is required. The values
 * mostly use snake_case; ValidateAccount is the only PascalCase code. All comparisons on these
 * codes are exact and case-sensitive.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.GenericPageProperties;

/// <summary>
/// Типы запросов на онлайн валидацию, которая может использоваться в том числе платежной формой.
/// </summary>
public static class ValidationRequestTypes
{
    /// <summary>
    /// The three generic_ codes here are the only ones that appear in Types; every other code is
    /// used through its constant alone.
    /// </summary>
    public const string RetrieveLiveValues = "generic_retrieve_live_values";
    public const string RetrieveProperties = "generic_retrieve_properties";
    public const string PropertiesValidation = "generic_properties_validation";
    public const string ValidateAccount = "ValidateAccount";
    public const string GenerateOtpCodeFt = "generate_otp_code_ft";
    public const string TrySendTelegramCode = "try_send_telegram_code";
    public const string ValidateOtpCodeFt = "validate_otp_code_ft";
    public const string ResendGenerateOtpCodeFt = "resend_generate_otp_code_ft";
    public const string VerifyNfcCard = "verify_nfc_card";
    public const string ValidateOtpCodeFtCall = "validate_otp_code_ft_call";
    public const string ConfirmFtCall = "confirm_ft_call";
    public const string ConfirmFtRecall = "confirm_ft_recall";
    public const string SendMonobankPush = "send_monobank_push";
    public const string SendTelriRenPush = "send_telriren_push";
    public const string SendVostokBankPush = "send_vostokbank_push";
    public const string SendBankPush = "send_vostokbank_push";
    
    /// <summary>
    /// Валидация для коммунальных услуг, где обработку делает бекенд
    /// </summary>
    public const string CommunalValidation = "communal_properties_validation";
    
    /// <summary>
    /// Валидация для коммунальных услуг, где обработку делает бекенд
    /// </summary>
    public const string CommunalSelectValue = "communal_select_value_validation";
    
    /// <summary>
    /// Перепроверка
    /// </summary>
    public const string RevalidateOrdersProducts = "revalidate_orders_products";
    
    /// <summary>
    /// Генерация QR-кода телеграм
    /// </summary>
    public const string GenerateTelegramQr = "generate_telegram_qr_code";
    
    /// <summary>
    /// Валидация ФИО клиента
    /// </summary>
    public const string ValidateClientFullName = "validate_client_full_name";
    
    /// <summary>
    /// Валидация ФИО получателя
    /// </summary>
    public const string ValidateRecipientFullName = "validate_recipient_full_name";

    /// <summary>
    /// Types holds only the three generic codes. The set below, built with a collection expression,
    /// uses the default ordinal and case-sensitive string comparer, so "Generate_OTP_code_ft" would
    /// not match GenerateOtpCodeFt. ValidateAccount, PropertiesValidation, the communal codes,
    /// RevalidateOrdersProducts and the push codes are not in it, so express_code is not required
    /// for them.
    /// </summary>
    public static string[] Types { get; } = [
        RetrieveLiveValues, RetrieveProperties, PropertiesValidation
    ];

    /// <summary>
    /// Сервисы, для которых express_code обязательное поле
    /// </summary>
    public static readonly HashSet<string> RequiredValidationRequestTypes =
    [
        GenerateOtpCodeFt,
        ValidateOtpCodeFt,
        ResendGenerateOtpCodeFt,
        VerifyNfcCard,
        ConfirmFtRecall,
        ConfirmFtCall,
        ValidateOtpCodeFtCall,
        GenerateTelegramQr,
        ValidateClientFullName,
        ValidateRecipientFullName,
        TrySendTelegramCode
    ];
}
