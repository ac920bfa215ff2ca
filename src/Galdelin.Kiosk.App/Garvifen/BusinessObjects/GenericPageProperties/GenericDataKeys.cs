/*
 * String keys shared across pages to store and look up generic page data, such as property lists,
 * live values, card reader results and service-list flags. The constants are compared as exact
 * text, so the literal values must stay unchanged for keys written by one part to be found by
 * another.
 */
using System;

namespace Garvifen.BusinessObjects.GenericPageProperties
{
    public static class GenericDataKeys
    {
        public const string PropertiesList = "generic_properties_list";

        public const string LiveValues = "generic_live_values";

        public const string RefreshPage = "generic_refresh_page";

        public const string LookupListKey = "generic_list_key";

        public const string LookupListFilter = "generic_list_filter";

        /// <summary>
        /// Unlike the others, this key ends with an underscore, which is the form of a prefix.
        /// </summary>
        public const string AdditionalParams = "additional_params_";

        public const string Action = "action";

        public const string FixedPrice = "fixed_price";

        public const string HideHeader = "hide_header";

        public const string CardReaderValue = "card_reader_value";

        public const string CardReaderValidTillValue = "card_reader_valid_till_value";

        public const string ForceUseDefValidationPage = "force_use_def_validation_page";

        public const string CardReaderTokenValue = "card_reader_token_value";

        public const string NfcCardValue = "nfc_card_value";

        public const string IsDynamicServiceList = "is_dynamic_service_list";

        public const string ServiceList = "service_list";

        /// <summary>
        /// The name and the value both keep the spelling "slected"; changing the text would stop it
        /// from matching data keyed by the old string.
        /// </summary>
        public const string SlectedGenericService = "slected_generic_service";

        public const string HideTotalOrdersCount = "hide_total_orders_count";

        public const string IsAddAdditionalService = "is_add_additional_service";

        public const string IsServiceListLogic = "is_service_list_logic";
    }
}
