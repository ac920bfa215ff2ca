/*
 * Lower-level commission contract that works on an IList of rules and an open time.
 * IsComissionInDateTimeRange is static abstract, so each implementing type must supply it, and it
 * is called through the type rather than through an instance.
 */
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Common.Interfaces.Commissions;

public interface ICommissionProcessorBase
{
    static abstract bool IsComissionInDateTimeRange(Commission comm, DateTime openTime, double openTimeSec);

    decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, out Commission commission);

    decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, out Commission commission);

    Commission GetCommissionForLess(IList<Commission> commissions, decimal totalSumReceived, DateTime openTime);
    Commission GetRequiredCommission(IList<Commission> commissions, decimal totalSumReceived, DateTime openTime);
}
