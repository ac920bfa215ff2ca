/*
 * Computes a commission either from the cash a customer inserts or from the amount to be paid,
 * using the same inputs in both directions. Each method returns the amount and also hands back the
 * Commission rule it chose through an out parameter.
 */
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Common.Interfaces.Commissions;

public interface ICommissionProcessor
{
    decimal CalculateCommissionByCashSum(
        int paymentMethod,
        List<Commission> commissions,
        DateTime paymentDate,
        decimal cashSum,
        bool includeCommissionForSms,
        bool isFixedPrice,
        bool useLastHighestCommission,
        out Commission commission);

    decimal CalculateCommissionByPaySum(
        int paymentMethod,
        List<Commission> commissions,
        DateTime paymentDate,
        decimal paySum,
        bool includeCommissionForSms,
        bool isFixedPrice,
        bool useLastHighestCommission,
        out Commission commission);
}
