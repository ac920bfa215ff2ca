/*
 * Standard fee rules, calculated either from cash inserted or from the amount to pay. Both pick a
 * tier, add its fixed `Sum` and `Rate` times the amount, round, then apply `Min` and `Max`. The
 * cash version caps each step at the cash sum, so the fee never exceeds the money inserted.
 */
using Galdelin.Kiosk.Data.Model.Services;
using System;
using System.Collections.Generic;

namespace Galdelin.Kiosk.Processing.Commissions;

public class CommissionProcessorStandart : CommissionProcessorBase
{
    /// <summary>
    /// Обычный расчет комиссии на основании введенной суммы
    /// </summary>
    public override decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, bool useLastHighestCommission)
    {
        return CommissionByCashSum(commissions, cashSum, openTime, out var _, useLastHighestCommission);
    }
    public override decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, out Commission commission, bool useLastHighestCommission)
    {
        var result = decimal.Zero;
        // The tier is chosen from the whole inserted amount, fee included.
        var comm = GetRequiredCommission(commissions, cashSum, openTime, useLastHighestCommission);
        if (comm != null)
        {
            // Определяем сумму комиссии из Sum
            if (comm.Sum != null)
            {
                // The fixed part alone can never exceed the inserted cash.
                result = Math.Min(comm.Sum.Value, cashSum);
            }

            // Определяем сумму комиссии из Rate
            if (comm.Rate != null)
            {
                // The rate applies to the whole cash sum, e.g. cash 100, `Sum` 1 and `Rate` 0.02
                // give 3 before rounding.
                result = result + (cashSum * comm.Rate.Value);
            }

            // Округляем комиссию
            result = RoundCommission(result, comm.RoundLeft, comm.RoundRight, comm.RoundGrain);

            // Округляем до минимальной комиссии
            if (comm.Min != null)
            {
                if (result < comm.Min.Value)
                {
                    // Raised to the minimum but never above the cash, e.g. cash 5 with `Min` 10
                    // gives 5.
                    result = Math.Min(cashSum, comm.Min.Value);
                }
            }

            // Округляем до максимальной комиссии
            if (comm.Max != null)
            {
                if (result > comm.Max.Value)
                {
                    result = Math.Min(cashSum, comm.Max.Value);
                }
            }

            // A final cap, since rounding up can push the fee past the cash.
            result = Math.Min(result, cashSum);
        }

        commission = comm;
        return result;
    }

    public override decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, bool useLastHighestCommission)
    {
        return CommissionByPaySum(commissions, paySum, openTime, out var _, useLastHighestCommission);
    }

    /// <summary>
    /// Обычный расчет комиссии на основании сума к оплате
    /// </summary>
    public override decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, out Commission commission, bool useLastHighestCommission)
    {
        // By pay sum the fee is added on top of the amount, so nothing here is capped by that
        // amount.
        var result = decimal.Zero;
        commission = GetRequiredCommission(commissions, paySum, openTime, useLastHighestCommission);
        if (commission != null)
        {
            // Определяем сумму комиссии из Sum
            if (commission.Sum != null)
            {
                result = commission.Sum.Value;
            }

            // Определяем сумму комиссии из Rate
            if (commission.Rate != null)
            {
                result = result + (paySum * commission.Rate.Value);
            }

            // Округляем комиссию
            result = RoundCommission(result, commission.RoundLeft, commission.RoundRight, commission.RoundGrain);

            // Округляем до минимальной комиссии
            if (commission.Min != null)
            {
                if (result < commission.Min.Value)
                {
                    // Inside this branch this always yields `Min`, e.g. pay 100, `Rate` 0.01 and
                    // `Min` 5 turn 1 into 5.
                    result = Math.Max(result, commission.Min.Value);
                }
            }

            // Округляем до максимальной комиссии
            if (commission.Max != null)
            {
                if (result > commission.Max.Value)
                {
                    result = Math.Min(result, commission.Max.Value);
                }
            }
        }

        return result;
    }
}
