/*
 * The IBAN linked to a client's phone for money transfers, as the server's iban_limits_data JSON
 * gives it: the account and phone, the client's City ID status, whether the IBAN may be changed,
 * and the transfer limits (per quarter, what is left of it, per day and operations per day) with a
 * flag whether to show them. A missing value stays null, so the screen can fall back to its own.
 */
using Garvifen.BusinessObjects.CityId;

namespace Garvifen.BusinessObjects.MoneyTransfer.Iban;

public class LinkedIbanLimitsData
{
    public string IBAN { get; set; }
    public string Phone { get; set; }
    public CityIdStatus? CityIdStatus { get; set; }
    public bool? AllowChangeIban { get; set; }
    public bool? ShowLimits { get; set; }
    public decimal? AmountPerQuarter { get; set; }
    public decimal? AvailableAmountPerQuarter { get; set; }
    public decimal? AmountPerDay { get; set; }
    public decimal? CountPerDay { get; set; }
}
