/*
 * Defines the string keys under which payment, identification, display and receipt values are
 * stored and looked up, together with ready-made key groups. The groups let callers test whether a
 * key or request type belongs to a category: confirmation request types, card-reader values,
 * client-identification values, keys to clear, phone keys, and validate-and-payment keys. Nested
 * static classes hold keys for recipient details, display values, verification method names, cash
 * desk data, IBAN transfers and push identification. Everything is static, so there is no instance
 * state. A key is matched by its exact string, so several identifiers that hold the same string
 * are interchangeable.
 */
using System.Collections.Generic;

using System.Linq;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Holds only constants, static fields and nested static classes, so members are reached
    /// through the type name. Const strings are copied into every assembly that uses them at build
    /// time. Changing a value here therefore reaches callers only after those callers are rebuilt.
    /// </summary>
    public class ValidationDataKey
	{
		/// <summary>
		/// Values mix snake_case, camelCase (clientName, orderId, payConfirmType, authCode) and
		/// PascalCase (Amount, NeedEnterPhoneNumber, OperationId). HashSet and List lookups with
		/// the default comparer are case-sensitive, so the value's exact spelling decides a match,
		/// never the identifier.
		/// </summary>
		public const string ClientName = "clientName";
		public const string GiocData = "gioc_xml";
		/// <summary>
		/// The four counter-value keys carry Obsolete, so each reference to them raises a build
		/// warning. They still resolve to their strings and still work as keys.
		/// </summary>
		[System.Obsolete("Delete after Dispatcher 3.3.4.30 and higher (08.07.2019)")]
		public const string OldCounterValue = "old_counter_value";
		[System.Obsolete("Delete after Dispatcher 3.3.4.30 and higher (08.07.2019)")]
		public const string FamilnyjOldCounterValue = "familnyj_old_counter_value";
		[System.Obsolete("Delete after Dispatcher 3.3.4.30 and higher (08.07.2019)")]
		public const string NewCounterValue = "new_counter_value";
		[System.Obsolete("Delete after Dispatcher 3.3.4.30 and higher (08.07.2019)")]
		public const string FamilnyjNewCounterValue = "familnyj_new_counter_value";
		public const string CountersList = "counters_list";
		public const string Orders = "orders";
		/// <summary>
		/// OrdersOld holds "products", which is not derived from its identifier. It is a separate
		/// key from Orders ("orders") and OrdersProducts ("orders_products"), and it is marked
		/// Obsolete as well.
		/// </summary>
		[System.Obsolete("Required for version of Dispatcher not greater than 3.3.4.2")]
		public const string OrdersOld = "products";
		public const string OrdersProducts = "orders_products";
		public const string FamilnyjMessage = "familnyj_message";
		public const string FamilnyjPaymentAmount = "familnyj_payment_amount";
		public const string DisplayDataOverride = "display_data_override";
		public const string ClientPayMaxBalance = "client_pay_max_balance";
		/// <summary>
		/// PayMaxOverride is also the first entry of NonOverrideablePaySums below.
		/// GatewayPayMaxOverride and PayMinOverride are not in that array.
		/// </summary>
		public const string PayMaxOverride = "pay_max_override";
		public const string GatewayPayMaxOverride = "gateway_pay_max_override";
		public const string PayMinOverride = "pay_min_override";

		public const string ClientMaxNonIdentifiedSum = "client_non_identified_pay_max_balance";
		public const string ServiceIdOverride = "serv_id_override";
		public const string ServiceIdOverrideUsed = "serv_id_override_used";
		public const string PrintData = "print_data";
		public const string GiocDate = "gioc_date";
		public const string GiocService = "gioc_service";
		/// <summary>
		/// DisplayData and DisplayDataKey, declared further down, both hold "_display_data_".
		/// Either name therefore reads and writes the same entry.
		/// </summary>
		public const string DisplayData = "_display_data_";
		public const string ValidateMessage = "validate_message";
		public const string UseValidationErrorMessageBox = "use_validation_error_message_box";
		public const string ValidationErrorIsInfoMessage = "validation_error_is_info_message";
		public const string VerificationRequired = "verification_required";
		public const string VerificationProcessId = "verification_id";
		public const string VerificationProcessIdFirst = "verification_id_first";
		public const string VerificationRequiredUsed = "verification_required_used";
		public const string AllowVerification = "allowverification";
		public const string ClientBalance = "client_balance";
		public const string RequestType = "request_type";
        public const string FlashpayId = "flashpay_id";
		public const string SelectedVerificationDocTypeId = "selected_verification_doc_type_id";
		public const string PassportEnterRequired = "passport_enter_required";
		public const string InternalPassportIsIdCard = "internal_passport_is_id_card";
		public const string MoneyTransfersRecipientNotFound = "money_transfers_recipient_not_found";
		public const string MoneyTranferCardRegistarationService = "money_tranfer_card_registaration_service";

		/// <summary>
		/// FixedPrice, PaySum and Ticket are static properties, not constants. Each access returns
		/// the literal, but they cannot be used where a compile-time constant is required, such as
		/// a case label, an attribute argument or another const. FlashpayPayId and SubProviderId
		/// below behave the same way.
		/// </summary>
		public static string FixedPrice => "fixed_price";
		public static string PaySum => "pay_sum";
		public static string Ticket => "ticket";
		/// <summary>
		/// Holds "pay_max_override", "pay_sum" and "fixed_price", in that order. It is a public
		/// static array field that is not readonly, so both the field and its elements can be
		/// replaced at run time. Reading PaySum and FixedPrice here during type initialization
		/// depends on no other static field, because they return literals.
		/// </summary>
		public static string[] NonOverrideablePaySums = {PayMaxOverride, ValidationDataKey.PaySum, ValidationDataKey.FixedPrice};

		public const string OrderId = "orderId";
		public const string PeriodMode = "periodMode";
		public const string IgnoreValidate = "ignore_validate";
		public const string CommunalAccount = "communal_account";
        public const string Okpo = "okpo";
        public const string Iban = "iban";
        public const string Fio = "fio";
        public const string Adress = "adress";

        public const string NeedEnterPhoneNumber = "NeedEnterPhoneNumber";
        public const string RequiredEnterPhoneNumber = "RequiredEnterPhoneNumber";

		public const string PayType = "pay_type";
		public const string ExternalId = "external_id";

		public const string TelNumber = "tel_number";
		public const string AccNumber = "acc_number";
		public const string CardNumber = "card_number";
		public const string Account = "account";
		public const string AccountNumber = "account_number";
		public const string Pan = "pan";
		public const string ExtServiceId = "ext_serv_id";
		public const string Description = "description";

		public const string PayerName = "payer_name";

		public const string SmsCode = "sms_code";
		public const string SmsData = "sms_data";

		public const string AccessToken = "access_token";
		public const string Qrs = "qrs";
		
		/// <summary>
		/// Need confirm phone before  CreateOrder
		/// </summary>
		public const string NeedConfirmPhone = "need_confirm_phone";
		public const string ConfirmPhoneCode = "confirm_phone_code";

		// orders creates from CreateOrderReport
		public const string FinSystemExtPayId = "fin_system_ext_pay_id";
		public const string PaymentSystemId = "payment_system_id";
		public const string PaymentSystemName = "payment_system_name";

		public const string AdditionalParameter1 = "additional_parameter1";
		/// <summary>
		/// Addresss holds "address" and Adress holds "adress", so they are two different keys.
		/// </summary>
		public const string Addresss = "address";
		public const string OriginalAdditionalInfo = "original_additionalInfo";

		public const string Token = "token";
		public const string AdTags = "ad_tags";
		public const string UtilitiesInputXml = "utilities_input_xml";

		public const string DestName = "dest_name";
		public const string DestOkpo = "dest_okpo";
		public const string DestBankMfo = "dest_bank_mfo";
		public const string DestBankName = "dest_bank_name";
		public const string DestAccountNumber = "dest_account_number";
		public const string TranDest = "tran_dest";
        /// <summary>
        /// IBAN and Iban are distinct identifiers, because C# names are case-sensitive, but both
        /// hold "iban" and so address one entry.
        /// </summary>
        public const string IBAN = "iban";
        public const string PayerInn = "payer_inn";
		public const string StructTranDestFlag = "struct_tran_dest_flag";
		public const string StructTranDestPayCod = "struct_tran_dest_pay_cod";

		public const string Meters = "meters";
		public const string GiocMeters = "gioc_meters";

		public const string DisplayOperationType = "display_operation_type";
		/// <summary>
		/// Amount is "Amount" with a capital A. It is distinct from PayAmount ("pay_amount") and
		/// from DisplayValues.Amount ("_dv_amount").
		/// </summary>
		public const string Amount = "Amount";

		public const string DoctorFio = "doctor_fio";
		public const string BirthDate = "birth_date";
		public const string UtilitiesOutputXml = "utilities_output_xml";
		public const string NeedValidateUtilities = "need_validate_utilities";
		public const string PayConfirmType = "payConfirmType";
		public const string DontRevalidateOnVerification = "dont_revalidate_on_verification";

		/// <summary>
		/// DestAccontNumber holds the same "dest_account_number" as DestAccountNumber.
		/// </summary>
		public const string DestAccontNumber = "dest_account_number";
		public const string DisplayDataKey = "_display_data_";

		public const string SenderPhone = "sender_phone";
		public const string ReceiverPhone = "receiver_phone";
		public const string BankName = "bank_name";
		public const string DateTo = "date_to";
		public const string DateFrom = "date_from";
		public const string PayerFio = "payer_fio";
		public const string RecipientFio = "recipient_fio";
		public const string CreditAccountNumber = "credit_account_number";
		public const string RecipientInn = "recipient_inn";
        public const string RecipientName = "recipient_name";
        public const string RecipientOkpo = "recipient_okpo";
        public const string RecipientMfo = "recipient_mfo";
        public const string CreditMfo = "credit_mfo";

		public const string CounterType = "counter_type";
        public const string AccountBalance = "account_balance";
        public const string UnpaidAmount = "unpaid_amount";

        public const string PayId = "pay_id";
		public const string ServName = "serv_name";
		public const string OriginalPayId = "original_pay_id";
		public const string RequiresExtFinSystemId = "requires_ext_fin_system_id";
		public const string ApplyingNumber = "applying_number";
		public const string NfcUsed = "nfc_used";

		public const string IsTokenCard = "is_token_card";
		public const string TokenRequestor = "token_requestor";

		public const string PayerFirstName = "payer_first_name";
		public const string RecipientFirstName = "recipient_first_name";
		public const string PayerSurname = "payer_surname";
		public const string RecipientSurname = "recipient_surname";
		public const string PayerPatronymic = "payer_patronymic";
		public const string RecipientPatronymic = "recipient_patronymic";

		public const string CardValidTill = "card_valid_till";
		public const string PhonePropertyOverride = "phone_property_override";

        public const string PayerPhoneNumber = "payer_phone_number";
        public const string RefundMoneyTransfer = "refund_money_transfer";
        public const string CanRefundMoney = "can_refund_money";
		public const string DestPhoneNumber = "dest_phone_number";

		public const string NeedPay = "need_pay";
        public const string ProcessTransfer = "process_transfer";
        public const string SecretCode = "secret_code";
        public const string ValuteDate = "valute_date";
        public const string MtPersonId = "mt_person_id";
        public const string RecommendedAmount = "recommended_amount";
		
		public const string Debt = "debt";
        /// <summary>
        /// Debt and OutstandingDebt both hold "debt", so both name one entry.
        /// </summary>
        public const string OutstandingDebt = "debt";
		public const string BlockingReason = "blocking_reason";
		public const string CheckNfcVerification = "check_nfc_verification";

        public const string ProductId = "product_id";
        public const string ProductName = "product_name";

        public const string RecipientFullName = "recipient_full_name";

        public const string PayAmount = "pay_amount";
        public const string CommAmount = "comm_amount";

        public const string KioskId = "kiosk_id";
		
        public const string IsVerifiedByBank = "is_verified_by_bank";

		public const string IsCardByToken = "is_card_by_token";
		
		public const string DateOfBirth = "date_of_birth";
		public const string DateOfBirthRecipient = "date_of_birth_recipient";
		
		public const string DateOfBirthEnterRequired = "date_of_birth_enter_required";
		public const string DateOfBirthRecipientEnterRequired = "date_of_birth_recipient_enter_required";
		public const string OrderAmount = "order_amount";
		public const string internalPassport = "internal_passport";
		public const string externalPassport = "external_passport";
		public const string PermanentResidencePermit = "permanent_residence_permit";
		public const string TemporaryResidencePermit = "temp_residence_permit";
		public const string TemporaryCertificateOfACitizenOfUkraine = "temp_cert_citizen_ua";
		public const string NeedConfirmClient = "need_confirm_client";
		public const string NeedConfirmRecipient = "need_confirm_client_recipient";
		public const string ClientConfirmed = "client_confirmed";
		public const string DoNotValidateAfterClientConfirmed = "do_not_validate_after_client_confirmed";
		public const string FinTelNumber = "fin_tel_number";
		public const string ClientTelNumber = "client_tel_number";
		public const string FinOrAccNumber = "fin_or_acc_number";
		public const string TelOrAccNumber = "tel_or_acc_number";
		public const string CardOrAccNumber = "card_or_acc_number";
		/// <summary>
		/// These four request-type strings, together with the seven request types and
		/// TrySendTelegramCode declared further down, make up ConfirmationRequestTypes.
		/// </summary>
		public const string GenerateOtpCodeRequestType = "generate_otp_code_ft";
		public const string ResendGenerateOtpCodeRequestType = "resend_generate_otp_code_ft";
		public const string VerifyNfcCardRequestType = "verify_nfc_card";
		public const string ValidateOtpCodeFtRequestType = "validate_otp_code_ft";
		/// <summary>
		/// Twelve request types that count as confirmation steps. Most of them are declared further
		/// down, which compiles and initializes correctly only because they are const values fixed
		/// at build time. Static fields, by contrast, initialize in textual order. The field is
		/// readonly, but the set itself is not, so an Add or Remove at run time changes it for
		/// every user. Contains uses the default ordinal, case-sensitive comparer.
		/// </summary>
		public static readonly HashSet<string> ConfirmationRequestTypes = new HashSet<string>()
		{
			VerifyNfcCardRequestType,
			GenerateOtpCodeRequestType,
			ResendGenerateOtpCodeRequestType,
			ValidateOtpCodeFtRequestType,
            ValidateOtpCodeFtCallRequestType,
            ConfirmFtCallRequestType,
			ConfirmFTRecallRequestType,
			SendMonobankPushRequestType,
			SendTelriRenPushRequestType,
            SendVostokBankPushRequestType,
            GenerateTelegramQrRequestType,
			TrySendTelegramCode
        };
		
		/// <summary>
		/// Its only entry, "generate_telegram_qr_code", is also in ConfirmationRequestTypes. Being
		/// a List, Contains scans its items in order, which costs nothing for one element.
		/// </summary>
		public static readonly List<string> AlwaysCreateNewIdentificationRequestTypes = new List<string>()
		{
			GenerateTelegramQrRequestType
		};
		
		/// <summary>
		/// ValidateRecipientFullName is in both this list and RecipientFullNameRequestTypes. A
		/// recipient full-name request therefore matches both, and a check against this list alone
		/// cannot tell a client request from a recipient one.
		/// </summary>
		public static readonly List<string> ClientFullNameRequestTypes = new List<string>()
		{
			ValidateClientFullNameRequestType,
			ValidateRecipientFullName
		};
		
		public static readonly List<string> RecipientFullNameRequestTypes = new List<string>()
		{
			ValidateRecipientFullName
		};
		
		/// <summary>
		/// Four keys written from card reading. CardReaderValue is declared further down and can be
		/// used here because it is const.
		/// </summary>
		public static readonly HashSet<string> CardReaderVariables = new HashSet<string>()
		{
			CardReaderValue,
			NfcUsed,
			IsTokenCard,
			CardValidTill
		};

		/// <summary>
		/// Ten keys that hold client and recipient confirmation state: confirmed flags, full-name
		/// confirmation flags and ids, the code and client id. All of them are const, so
		/// declaration order does not matter.
		/// </summary>
		public static readonly HashSet<string> ClientIdentificationVariables = new HashSet<string>()
		{
			ClientConfirmed,
			ClientCnsId,
			OtpCodeFt,
			NeedConfirmFullName,
            NeedConfirmRecipientFullName,
			RecipientFullNameConfirmed,
			FullNameConfirmed,
			RecipientFullNameVerificationId,
			FullNameVerificationId,
			ClientFullNameId
        };

		/// <summary>
		/// Built once at type initialization by copying both sets into a new HashSet. It must stay
		/// below CardReaderVariables and ClientIdentificationVariables, because static initializers
		/// run in textual order. Placed above them, both sources would still be null, Concat would
		/// throw ArgumentNullException, and the type would fail to initialize. The sources share no
		/// key, so the result has 4 + 10 = 14 entries. Later changes to the source sets do not
		/// reach this copy.
		/// </summary>
		public static readonly HashSet<string> CleanupVariables = new HashSet<string>(CardReaderVariables.Concat(ClientIdentificationVariables));

		/// <summary>
		/// A static field that is neither const nor readonly. It can be reassigned at run time and
		/// cannot be used where a constant is needed.
		/// </summary>
		public static string RevalidateOrdersProducts = "revalidate_orders_products";

		/// <summary>
		/// Seven keys. Two come from constants, "orders_products" and "communal_template" (the
		/// latter declared further down). The other five are literals with no named constant in
		/// this class. The field is public, static and not readonly, so it can be replaced or its
		/// contents changed at run time.
		/// </summary>
		public static HashSet<string> ValidateAndPaymentTypeKeys = new HashSet<string>()
		{
			OrdersProducts,
			CommunalTemplate,
			"generic_template",
			"generic_properties_list",
			"generic_live_values",
			"generic_list_filter",
			"service_list"
		};

		/// <summary>
		/// Exactly three keys: "tel_number", "fin_tel_number" and "receiver_phone". Other
		/// phone-related keys such as "sender_phone" or "client_tel_number" do not match.
		/// </summary>
		public static HashSet<string> PhoneKeys = new HashSet<string>()
		{
			TelNumber,
			FinTelNumber,
			ReceiverPhone
		};

		public const string CardReaderValue = "card_reader_value";
		public const string NfcCardValue = "nfc_card_value";
		public const string OtpCodeFt = "otp_code_ft";
		public const string ForceEnterOtpCodeFt = "force_enter_otp_code_ft";
		public const string ForceEnterFt = "force_enter_ft";
		public const string ProhibitClientConfirmationViaNFC = "prohibit_payment_confirmation_via_nfc";
		public const string UseSmsForPaymentConfirm = "use_sms_for_payment_confirm";
		
		public const string UseIvrCodeEnter = "use_ivr_code_enter";
		public const string UseTelegramCodeEnter = "use_telegram_code_enter";
		public const string UseLastDigitsOfCallingNumberEnter = "use_last_digits_of_сalling_number_enter";
		public const string UsedIvrCodeEnter = "used_ivr_code_enter";
		public const string UseTelegramPopupQr = "use_telegram_popup_qr";

		public const string UseCallYourself = "use_сall_yourself_method";
        public const string TelegramQrCnsConfirm = "telegram_qr_cns_confirm";
		
		public const string CallNumberOfAttempts = "call_number_of_attempts";

		public const string NeedOpenChooseCnsMethod = "need_open_choose_cns_method";
		public const string ChooseCnsMethodButtons = "choose_cns_method_buttons";
		public const string ClearChooseCnsMethodButtons = "clear_choose_cns_method_buttons";
		public const string HideUsedCnsMethodButtons = "hide_used_cns_method_buttons";
		public const string VerificationMethod = "verification_method";
		public const string NextRequestTypeToGenOtp = "next_request_type_to_gen_otp";

		public const string ErrorCode = "error_code";

		public const string ExecuteDate = "execution_date";
		public const string ExecuteDateP = "execution_date_p";
		/// <summary>
		/// These request types sit after ConfirmationRequestTypes but are members of it. Because
		/// they are const, the set sees their values regardless of order.
		/// </summary>
		public const string ValidateOtpCodeFtCallRequestType = "validate_otp_code_ft_call";
		public const string ConfirmFtCallRequestType = "confirm_ft_call";
		public const string ConfirmFTRecallRequestType = "confirm_ft_recall";
		public const string SendMonobankPushRequestType = "send_monobank_push";
        public const string GenerateTelegramQrRequestType = "generate_telegram_qr_code";
		public const string ValidateClientFullNameRequestType = "validate_client_full_name";
		public const string ValidateRecipientFullName = "validate_recipient_full_name";
        public const string TrySendTelegramCode = "try_send_telegram_code";

		public const string ExtClientId = "ext_client_id";
		public const string ExtIBAN = "ext_iban";
		public const string ExtReceiverPhone = "ext_receiver_phone";
		public const string ClientCnsId = "client_cns_id";

		public const string IsBatch = "is_batch";
		public const string ClientChoiceToPayMax = "client_choice_to_pay_max";
		
		public static string FlashpayPayId => "flashpay_pay_id";
		public const string DetailsOfPayment = "detailsOfPayment";

		public const string MeestPayerPhone = "meest_payer_phone";
		
		public const string CommonCategoryId = "common_category_id";
		
		public const string CourierTelNumber = "couier_tel_number";

        public const string OperationId = "OperationId";
        public const string StatusCode = "status_code";
		public const string EnterCardNumber = "enter_card_number";
		public const string ExtTransactionId = "ExtTransactionId";

		public static string SubProviderId => "sub_provider_id";
		public const string UsePushClientIdentification = "use_push_client_identification";
		public const string AllowDuplicatePayments = "allow_duplicate_payments";
        public const string ClientIdentificationRequired = "client_identification_required";
        public const string SendTelriRenPushRequestType = "send_telriren_push";

        /// <summary>
        /// Custom code entered by user from sms or etc
        /// </summary>
        public const string ExtOtpCode = "ext_otp_code";

        public const string AuthCode = "authCode";
        public const string NeedEnterExtOtpCode = "need_enter_ext_otp_code";
		
		public const string NeedEnterAmount = "NeedEnterAmount";
		
		public const string ServiceCode = "service_code";
		public const string CommissionsOverride = "commissions_override";
		public const string BillNumber = "bill_number";
		public const string RefStan = "ref_stan";
		public const string CurrencyISO = "currency_iso";

		public const string UseBaseCommissionForOverrideService = "use_base_commission_for_override_service";
		public const string ShipmentNumber = "shipment_number";
		public const string IsFaulveldeNixBatch = "is_fault_payment_batch";

        public const string Parcelcode = "parcelcode";
        public const string PayOpenInterval = "pay_open_interval";
		
		public const string EICCode = "eic_code";
		
		public const string PaymentTemplate = "payment_template";
		public const string NeedToOpenPaymentTemplatePage = "need_to_open_payment_template_page";
		
		public const string PayerInnEnterRequired = "payer_inn_enter_required";

        public const string SendVostokBankPushRequestType = "send_vostokbank_push";
		
		public const string Email = "email";
		public const string NeedEnterEmail = "NeedEnterEmail";
		
		public const string HideCommissionsOnServiceAmountPage = "hide_commissions_on_service_amount_page";
		
		public const string IsQuestionnairePush = "is_questionnaire_push";
		public const string Commission = "commission";
		public const string NeedEnterFullName = "need_enter_full_name";
		public const string ShowBankCommissionOnPayout = "show_bank_commission_on_payout";

		public const string Url = "url";

		public const string MovedToMainMenu = "moved_to_main_menu";

		public const string PayoutValidatorError = "payout_validator_error";
		public const string ValidatorNotRespond = "validator_not_respond";

		public const string ServiceNameOverride = "service_name_override";
		public const string AllowedVerificationTypeId = "allowed_verification_type_id";

		public const string GercAdditionalData = "GercAdditionalData";
        public const string IsPaymentValidate = "IsPaymentValidate";
		public const string ForceCnsMethod = "force_cns_method";
		public const string TelegramCnsMethod = "telegram_cns_method";
		public const string CallMeCnsMethod = "call_me_cns_method";
		public const string CallYourselfMethod = "call_yourself_cns_method";
		public const string NeedValidateAfterVerification  = "need_validate_after_verificaton";

		public const string CommunalTemplate = "communal_template";
		public const string CommunalSelectValuePageTemplate = "communal_select_value_page_template";
		public const string CommunalSelectedValueData = "communal_selected_value_data";
		
		public const string ExtKioskId = "ext_kiosk_id";
		public const string ExtKioskRegion = "ext_kiosk_region";
		public const string ExtKioskCity = "ext_kiosk_city";
		public const string ExtKioskAddress = "ext_kiosk_address";

		public const string RevenueDestName = "revenue_dest_name";
		public const string RevenueDestOkpo = "revenue_dest_okpo";

		public const string RevenueConfidantName = "revenue_confidant_name";
		public const string RevenueConfidantPassport = "revenue_confidant_passport";
		public const string RevenueConfidantOkpo = "revenue_confidant_okpo";
		public const string RevenueProxy = "revenue_proxy";
		
		public const string BlockBackButtonOnPay = " block_back_button_on_pay";

		public const string BudgetClassificationName = "budget_classification_name";
		public const string BudgetClassificationCode = "budget_classification_code";

		public const string BudgetDestOkpo = "budget_dest_okpo";
		public const string BudgetDestName = "budget_dest_name";
		public const string BudgetCity = "budget_city";

		public const string BudgetDestinationOkpo = "budget_destination_okpo";
		public const string BudgetDestinationName = "budget_destination_name";
		
		public const string PushType = "push_type";
		public const string BankSubproductId = "bank_subproduct_id";
		public const string IsCardTokenized = "is_card_tokenized";
		public const string QrData = "qr_data";
		
		public const string SkipRecipientInfo = "skip_recipient_info";

		public const string PayerCardNumber = "payer_card_number";
		public const string IsChildCard = "is_child_card";
		public const string DoNotRaiseLimitForChildCards = "do_not_raise_limit_for_child_cards";
		public const string RevalidateAllServices = "revalidate_all_services";

		public const string NeedConfirmRecipientFullName = "need_confirm_recipient_full_name";
		public const string NeedConfirmFullName = "need_confirm_full_name";
		public const string FullNameConfirmed = "full_name_comfirmed";
		public const string RecipientFullNameConfirmed = "recipient_full_name_comfirmed";
		public const string ClientFullNameId = "client_full_name_id";
		public const string RecipientFullNameId = "recipient_client_full_name_id";
		public const string LastClientFullNameId = "last_client_full_name_id";
		public const string LastVerificationClientFullNameId = "last_verification_client_full_name_id";
		public const string FullNameVerificationId = "full_name_verification_id";
		public const string RecipientFullNameVerificationId = "recipient_full_name_verification_id";

		public const string AmountAlert = "amount_alert";
		public const string AgreeWithCall = "agree_with_call";
		public const string UseParentServiceOnBackProcess = "use_parent_service_on_back_process";
		public const string InvoiceCode = "invoice_code";
		/// <summary>
		/// A single key string. It is separate from the ValidateAndPaymentTypeKeys set above, whose
		/// name differs only by "Type".
		/// </summary>
		public const string ValidateAndPaymentKeys = "validate_and_payment_keys";

		/// <summary>
		/// Recipient detail keys, each prefixed "_ri_" so they cannot collide with the top-level
		/// keys. All is a public static List that is not readonly, so callers can replace it or
		/// change its items.
		/// </summary>
		public static class RecipientInfo
		{
			public const string FullName = "_ri_full_name";
			public const string Passport = "_ri_passport";
			public const string TaxNumber = "_ri_tax_number";
			public const string Address = "_ri_address";
			public const string Birthdate = "_ri_birthdate";
			public const string Birthplace = "_ri_birthplace";

			public static List<string> All = new List<string>()
			{
				FullName,
				Passport,
				TaxNumber,
				Address,
				Birthdate,
				Birthplace
			};
		}

		/// <summary>
		/// Display keys that start with "_dv_", except ValuteDate. All lists them in its own order,
		/// which ends with CommAmount, PayAmount and Amount, not in declaration order.
		/// </summary>
		public static class DisplayValues
		{
			/// <summary>
			/// Inside this nested class, PaymentSystemName, KioskId, DestOkpo, DestBankName,
			/// DestAccountNumber, TranDest, PayerName, RecipientName, RecipientOkpo, RecipientMfo,
			/// ExecutionDate, ValuteDate, Amount, PayAmount and CommAmount hide the outer constants
			/// of the same name. All therefore gets the nested values, and the outer ones must be
			/// written as ValidationDataKey.Name.
			/// </summary>
			public const string PaymentSystemName = "_dv_ps_name";
			/// <summary>
			/// Holds "display_valute_date" without the "_dv_" prefix. It is distinct from the outer
			/// ValuteDate ("valute_date").
			/// </summary>
			public const string ValuteDate = "display_valute_date";
			public const string KioskId = "_dv_kiosk_id";
			public const string DestOkpo = "_dv_dest_okpo";
			public const string DestBankName = "_dv_dest_bank_name";
			public const string DestAccountNumber = "_dv_dest_account_number";
			public const string TranDest = "_dv_tran_dest";
			public const string TranDestP = "_dv_tran_dest_p";
			public const string PayerName = "_dv_payer_name";
			public const string PayerNameP = "_dv_payer_name_p";
			public const string RecipientName = "_dv_recipient_name";
			public const string RecipientNameP = "_dv_recipient_name_p";
			public const string RecipientOkpo = "_dv_recipient_okpo";
			public const string RecipientMfo = "_dv_recipient_mfo";
			public const string AcquireName = "_dv_acquire_name";
			public const string ExecutionDate = "_dv_execution_date";
			public const string ExecutionDateP = "_dv_execution_date_p";
			public const string Amount = "_dv_amount";
			public const string PayAmount = "_dv_pay_amount";
			public const string CommAmount = "_dv_comm_amount";
			public const string AdditionalInformation = "_dv_additional_information";
			public const string TranDestWeb = "_dv_tran_dest_web";
			public const string ExternalTerminalName = "_dv_external_terminal_name";
			public const string PaymentSystem = "_dv_payment_system";
			public const string OperationType = "_dv_operation_type";

			public static List<string> All = new List<string>()
			{
				PaymentSystemName,
				ValuteDate,
				KioskId,
				DestOkpo,
				DestBankName,
				DestAccountNumber,
				TranDest,
				PayerName,
				RecipientName,
				RecipientOkpo,
				AcquireName,
				ExecutionDate,
				OperationType,
				PaymentSystem,
				ExternalTerminalName,
				TranDestWeb,
				AdditionalInformation,
				CommAmount,
				PayAmount,
				Amount
			};
		}

		/// <summary>
		/// Method names are PascalCase strings. VerificationQrPages holds the three Diia names but
		/// not MonobankQuestionnaire. It is a public static array that is not readonly, so its
		/// elements can be changed at run time.
		/// </summary>
		public static class VerificationMethodName
		{
			public const string DiiaQr = "DiiaQr";
			public const string DiiaQrSign = "DiiaQrSign";
			public const string DiiaQrInTwoStep = "DiiaQrInTwoStep";
			public const string MonobankQuestionnaire = "MonobankQuestionnaire";

			public static string[] VerificationQrPages = {DiiaQr, DiiaQrSign, DiiaQrInTwoStep};
		}

		/// <summary>
		/// Three keys, all prefixed "cash_desk_", reached as ValidationDataKey.CashDeskKeys.Name.
		/// </summary>
		public static class CashDeskKeys
		{
			public const string CashDeskKsoNumber = "cash_desk_kso_number";
			public const string CashDeskShopAddress = "cash_desk_shop_address";
			public const string CashDeskReceiptNumber = "cash_desk_receipt_number";
		}

		/// <summary>
		/// Keys for IBAN transfers. NewIban ("new_iban") is separate from the outer Iban ("iban")
		/// and ExtIBAN ("ext_iban").
		/// </summary>
		public static class IbanTransfers
		{
			public const string IbanLimitsData = "iban_limits_data";
			public const string IsChangeIbanProcess = "is_change_iban_process";
			public const string NewIban = "new_iban";
			public const string NeedShowIbanEnterPage = "need_show_iban_enter_page";
			public const string NeedShowTaxNumEnterPage = "need_show_tax_num_enter_page";
			public const string NeedChooseLimits = "need_choose_limits";
			public const string LimitType = "limit_type";
			public const string WithoutVerification = "without_verification";
			public const string WithVerification = "with_verification";
			public const string IbanNotLinked = "iban_not_linked";
		}

		/// <summary>
		/// Lowercase values that are not the same strings as the push request types such as
		/// "send_monobank_push". Comparing a request type against these never matches.
		/// </summary>
		public static class PushIdentificationTypes
		{
			public const string Monobank = "monobank";
			public const string Telriren = "telriren";
			public const string VostokBank = "vostokbank";
		}
    }
}
