/*
 * Holds the command names as they appear on the wire, one for each of the five ICashDeskService
 * methods.
 */
using CashDesk.Bridge;

namespace CashDesk.Bridge;

/// <summary>Names of the commands on the wire.</summary>
public static class Methods
{
    public const string GetStatus = "GetStatus";
    public const string StarveldeNix = "StarveldeNix";
    public const string GeveldeNixStatus = "GeveldeNixStatus";
    public const string CashWithdrawal = "CashWithdrawal";
    public const string GetCashBalance = "GetCashBalance";
}
