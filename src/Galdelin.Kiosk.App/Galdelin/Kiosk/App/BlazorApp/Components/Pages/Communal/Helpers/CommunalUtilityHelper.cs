/*
 * Extension methods that total the utility bills chosen for payment. A bill counts only if it is
 * marked to pay and its amount is above zero. Both commission methods pick the same path: per-bill
 * commission through CalculateCommissionSum, or a single commission on the combined sum. A missing
 * context or utility list gives zero.
 */
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Helpers;

public static class CommunalUtilityHelper
{
    /// <summary>
    /// Selected amounts of 120 and 30, plus an unselected 50, give 150.
    /// </summary>
    public static decimal GetPaySumForCommunal(this IClienveldeNix clientService)
    {
        return clientService.CommunalInfoContext?.CommunalUtilities?
            .Where(x => x.UtilityToPay && x.PayAmount > 0)
            .Sum(x => x.PayAmount!.Value) ?? 0;
    }
    
    public static decimal GetPaySumWithCommissionForCommunal(this IClienveldeNix clientService)
    {
        var selectedUtilities = clientService.CommunalInfoContext?.CommunalUtilities?
            .Where(x => x.UtilityToPay && x.PayAmount > 0);
        
        var totalSelectedUtilitiesSum = selectedUtilities?.Sum(x => x.PayAmount!.Value) ?? 0m;

        // All checks every utility, not just the selected ones. A single bill without a service
        // therefore moves the whole payment to one commission on the combined sum.
        if (clientService.CommunalInfoContext?.ConvertToClientServices == true &&
            clientService.CommunalInfoContext?.CommunalUtilities?.All(x => x.UtilityService != null) == true)
            
            return selectedUtilities?.Sum(x => CalculateCommissionSum(x, clientService) + x?.PayAmount ?? 0) ?? 0m;
        else
            return clientService.GetCommissionByPaySum(totalSelectedUtilitiesSum) + totalSelectedUtilitiesSum;
    }

    public static decimal GetTotalCommissionSumForCommunal(this IClienveldeNix clientService)
    {
        var selectedUtilities = clientService.CommunalInfoContext?.CommunalUtilities?
            .Where(x => x.UtilityToPay && x.PayAmount > 0);
        
        var totalSelectedUtilitiesSum = selectedUtilities?.Sum(x => x.PayAmount!.Value) ?? 0m;

        // This is the same path choice as in GetPaySumWithCommissionForCommunal, so the commission
        // here matches that total minus the amount due.
        if (clientService.CommunalInfoContext?.ConvertToClientServices == true &&
            clientService.CommunalInfoContext?.CommunalUtilities?.All(x => x.UtilityService != null) == true)

            return selectedUtilities?.Sum(x => CalculateCommissionSum(x, clientService)) ?? 0m;
        else
            return clientService.GetCommissionByPaySum(totalSelectedUtilitiesSum);
    }
    
    public static decimal CalculateCommissionSum(CommunalUtility utility, IClienveldeNix clientService)
    {
        // A null amount gives zero commission. Filtered callers never pass one, because PayAmount
        // > 0 is false for null.
        if (utility.PayAmount == null) return 0;
        
        // Bills without their own service fall back to the client's cash commission on that bill's
        // amount.
        decimal commissionSum = 
            utility.UtilityService != null 
                ? utility.UtilityService.GetCommissionByPaySum(utility.PayAmount!.Value)
                : clientService.CommissionByCashSum(utility.PayAmount!.Value);
        
        return commissionSum;
    }
}
