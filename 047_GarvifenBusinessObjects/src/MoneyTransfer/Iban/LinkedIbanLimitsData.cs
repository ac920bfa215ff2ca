/*
 * The IBAN linked to a client's phone and its transfer limits, as the server sends them in the
 * "iban_limits_data" variable (JSON). Missing numbers stay null so that the popup shows its
 * defaults.
 */
using Garvifen.BusinessObjects.CityId;

namespace Garvifen.BusinessObjects.MoneyTransfer.Iban
{
    public class LinkedIbanLimitsData
    {
        public string Phone { get; set; }

        public string IBAN { get; set; }

        public CityIdStatus? CityIdStatus { get; set; }

        public decimal? AmountPerQuarter { get; set; }

        public decimal? AvailableAmountPerQuarter { get; set; }

        public decimal? AmountPerDay { get; set; }

        public decimal? CountPerDay { get; set; }

        public bool? AllowChangeIban { get; set; }

        public bool? ShowLimits { get; set; }
    }
}
