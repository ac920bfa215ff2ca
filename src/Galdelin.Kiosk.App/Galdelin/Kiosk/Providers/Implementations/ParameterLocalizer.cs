/*
 * Resolves a payment detail field name to dictionary info. It uses a database entry mapped with
 * AutoMapper when one exists, otherwise a built-in table of field names to UIDs, otherwise a
 * translation of the name itself. GetLocalizedParameterAsync sits on top: it returns early when
 * the caller already supplies a UID or fallback text, and otherwise fills LocalizedUid by
 * translating the resolved UID.
 */
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Providers.Implementations.Base;
using Interfaces.DB;
using Interfaces.Languages;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Providers.Implementations
{
    internal class ParameterLocalizer : BaseProvider, IParameterLocalizer
    {
        protected IDBDetailsManager DetailsProvider { get; init; }
        /// <summary>
        /// Translator used both for translating unknown field names and for looking up text by UID.
        /// </summary>
        protected ILanguageContext LanguageContext { get; init; }

        public ParameterLocalizer(ILogger<BaseProvider> logger, IServiceProvider serviceProvider,
            IDBDetailsManager detailsManager,
            ILanguageContext languageContext)
            : base(logger, serviceProvider)
        {
            DetailsProvider = detailsManager;
            LanguageContext = languageContext;
        }

        /// <summary>
        /// Получает информацию о параметре (из БД или хардкод)
        /// </summary>
        public async Task<PaymentDetailsDictionaryInfo> GetParameterInfoAsync(string stringValue, CancellationToken token = default)
        {
            // Database entries take precedence over the table below. A non-null result is mapped
            // whole and returned without consulting the table.
            var dbParameter = await DetailsProvider.GetUidForDetailsKeyAsync(stringValue, token);
            if (dbParameter != null)
                return Mapper.Map<PaymentDetailsDictionaryInfo>(dbParameter);

            var info = new PaymentDetailsDictionaryInfo();

            // Matching is exact and case-sensitive, and several aliases share one UID, such as
            // payer_name and payer_fio. Priority is set only for a few fields; the others keep the
            // value a new object starts with.
            switch (stringValue)
            {
                case "tel_number":
                    info.Uid = 1419;
                    break;
                case "acc_number":
                    info.Uid = 1666;
                    break;
                case "tran_dest":
                    info.Uid = 1007;
                    break;
                case "credit_mfo":
                    info.Uid = 1005;
                    break;
                case "dest_okpo":
                    info.Uid = 1004;
                    break;
                case "recipient_name":
                    info.Uid = 1433;
                    break;
                case "recipient_inn":
                    info.Uid = 1434;
                    break;
                case "credit_account_number":
                    info.Uid = 1006;
                    break;
                case "dest_name":
                    info.Uid = 1003;
                    break;
                case "payer_name":
                case "payer_fio":
                    info.Uid = 1002;
                    break;
                case "additional_parameter1":
                    info.Uid = 1667;
                    break;
                case "date_from":
                    info.Uid = 1313;
                    break;
                case "date_to":
                    info.Uid = 1314;
                    break;
                case "bank_name":
                    info.Uid = 10106;
                    break;
                case "card_number":
                    info.Uid = 779;
                    break;
                case "receiver_phone":
                case "dest_phone_number":
                    info.Uid = 2363;
                    break;
                case "sender_phone":
                case "payer_phone_number":
                    info.Uid = 2362;
                    break;
                case "iban":
                    info.Uid = 2364;
                    break;
                case "display_data_override":
                    info.Uid = 2393;
                    info.Priority = 100;
                    break;
                case "dest_bank_mfo":
                    info.Uid = 2394;
                    break;
                case "dest_bank_name":
                    info.Uid = 2395;
                    break;
                case "_dv_dest_account_number":
                    info.Uid = 2396;
                    break;
                case "_display_data_":
                    info.Uid = 2397;
                    info.Priority = 100;
                    break;
                case "familnyj_message":
                    info.Uid = 2398;
                    info.Priority = 100;
                    break;
                case "unpaid_amount":
                    info.Uid = 2435;
                    break;
                case "pay_id":
                    info.Uid = 2434;
                    break;
                case "serv_name":
                    info.Uid = 2436;
                    info.Priority = 999;
                    break;

                case "cash_desk_kso_number":
                    info.Uid = 3173;
                    break;
                case "cash_desk_shop_address":
                    info.Uid = 3174;
                    break;
                case "cash_desk_receipt_number":
                    info.Uid = 3175;
                    break;

                default:
                    // Unknown names get no Uid, and the name itself is passed to Translate both as
                    // the key and as the fallback.
                    info.LocalizedUid = LanguageContext.Translate(stringValue, stringValue);
                    break;
            }

            return info;
        }

        /// <summary>
        /// Получает локализованное описание для поля
        /// </summary>
        /// <param name="paramName">Название параметра языкового словаря</param>
        /// <param name="defaultParamName">Строка по умолчанию</param>
        /// <param name="uid">UID параметра языкового словаря</param>
        public async Task<PaymentDetailsDictionaryInfo> GetLocalizedParameterAsync(string paramName, string defaultParamName = null, int? uid = null, CancellationToken token = default)
        {
            PaymentDetailsDictionaryInfo info = new PaymentDetailsDictionaryInfo();

            // Caller-supplied data skips all lookups. For example, uid 5 with paramName "x" gives
            // Uid 5 and TranslateWithDefault(5, "x"), while a null uid with defaultParamName
            // "Payer" gives Uid null and LocalizedUid "Payer" untranslated.
            if (uid.HasValue || !String.IsNullOrEmpty(defaultParamName))
            {
                info.Uid = uid;
                info.LocalizedUid = uid.HasValue ? LanguageContext.TranslateWithDefault(uid.Value, defaultParamName ?? paramName) : defaultParamName ?? paramName;

                return info;
            }

            // Reached only when uid is null and defaultParamName is null or empty.
            info = await GetParameterInfoAsync(paramName, token);

            // Fills LocalizedUid only when the lookup left it empty, which covers every hit in the
            // built-in table and any database entry mapped without it. For example, "tel_number"
            // absent from the database gives Uid 1419 and Translate("1419", "tel_number"). With no
            // Uid the key is an empty string. An empty defaultParamName is passed as the fallback,
            // since ?? only replaces null.
            if (String.IsNullOrEmpty(info.LocalizedUid))
                info.LocalizedUid = LanguageContext.Translate(info.Uid?.ToString() ?? String.Empty, defaultParamName ?? paramName);

            return info;
        }
    }
}
