/*
 * Tax-inclusive fee rules. The cash path works out a fee from the inserted money, then checks it:
 * the fee the pay-sum rule gives for the remainder must add back to exactly the cash. If that
 * check fails or the fee is zero, the cash path walks down through lower tiers until one passes.
 * The pay-sum path follows the same steps as the standard pay-sum rule.
 */
using Galdelin.Kiosk.Data.Model.Services;
using System;
using System.Collections.Generic;

namespace Galdelin.Kiosk.Processing.Commissions;

/// <summary>
/// Класс для расчета комиссии с НДС.
/// </summary>
public class CommissionProcessorVat : CommissionProcessorBase
{
    /// <summary>
    /// Расчет комиссии с учетом НДС на основании введенной суммы.
    /// </summary>
    /// <param name="commissions">Список используемых комиссий.</param>
    /// <param name="cashSum">Введенная сумма.</param>
    /// <param name="openTime">Текущее время.</param>
    /// <param name="useLastHighestCommission">Использовать последнюю комиссию, если сумма не попадает в диапазон.</param>
    /// <returns>Сумма комиссии.</returns>
    public override decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, bool useLastHighestCommission)
    {
        return CommissionByCashSum(commissions, cashSum, openTime, out var _, useLastHighestCommission);
    }

    public override decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, out Commission commission, bool useLastHighestCommission)
    {
        var commissionResult = decimal.Zero;
        var isSuccess = false;

        // Ищем комиссию, которая попадает в диапазон введённой суммы
        var comm = GetRequiredCommission(commissions, cashSum, openTime, useLastHighestCommission);
        if (comm != null)
        {
            // Рассчитываем комиссию сразу, чтобы иметь возможность её сравнивать для определения корректности расчетов
            commissionResult = CalculateCommissionByCashSum(comm, cashSum);

            // Проверяем корректность рассчетов
            isSuccess = IsCalculationValid(commissions, cashSum, openTime, commissionResult, useLastHighestCommission);
        }

        // Если у нас не получилось нормально рассчитать комиссию - пробуем найти комиссию с амаунтом ниже
        if (!isSuccess || commissionResult == 0)
        {
            decimal commissionByLess = cashSum;
            Commission lessComm;
            // Each step lowers the bound to the found tier's `AmountTo`, and only tiers strictly
            // below it qualify, so the loop ends. Later valid tiers overwrite earlier ones, and
            // the tier reported is the last one visited.
            while ((lessComm = this.GetCommissionForLess(commissions, commissionByLess, openTime)) != null)
            {
                // Вычисляем комиссию
                var checkCommissionResult = CalculateCommissionByCashSum(lessComm, cashSum);
                isSuccess = IsCalculationValid(commissions, cashSum, openTime, checkCommissionResult, useLastHighestCommission);
                if (isSuccess)
                {
                    commissionResult = checkCommissionResult;
                }

                commissionByLess = lessComm.AmountTo ?? 0;
                comm = lessComm;
            }
        }

        commission = comm;
        return commissionResult;
    }

    /// <summary>
    /// Removes the fee from the cash and recalculates the fee for the remainder by the pay-sum
    /// rule. The fee is valid only if fee plus remainder equals the cash exactly.
    /// </summary>
    private bool IsCalculationValid(IList<Commission> commissions, decimal cashSum, DateTime openTime, decimal calculatedCommission, bool useLastHighestCommission)
    {
        // Проверяем корректность введенной суммы.
        // Вычитаем комиссию из введённой суммы.
        var requiredSum = cashSum - calculatedCommission;

        // Видим какая комиссия должна быть для полученной суммы, без учета предыдущей комиссии.
        var checkCommission = Math.Min(CommissionByPaySum(commissions, requiredSum, openTime, useLastHighestCommission), cashSum);

        // Суммируем комиссию и сумму платежа — проверка на корректность расчетов. На выходе должны получить сумму, которую нам ввели в первый раз.
        return checkCommission + requiredSum == cashSum;
    }

    /// <summary>
    /// Same steps as the standard cash calculation. Here the minimum is applied without the cash
    /// cap, and only the final `Math.Min` keeps the fee within the cash.
    /// </summary>
    private decimal CalculateCommissionByCashSum(Commission comm, decimal cashSum)
    {
        decimal result = 0;
        // Определяем сумму комиссии из Sum
        if (comm.Sum != null)
        {
            result = Math.Min(comm.Sum.Value, cashSum);
        }

        // Определяем сумму комиссии из Rate
        if (comm.Rate != null)
        {
            result = result + (cashSum * comm.Rate.Value);
        }

        // Округляем комиссию
        result = RoundCommission(result, comm.RoundLeft, comm.RoundRight, comm.RoundGrain);

        // Округляем до минимальной комиссии
        if (comm.Min != null)
        {
            if (result < comm.Min.Value)
            {
                result = Math.Max(result, comm.Min.Value);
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

        // Проверяем чтобы комиссия не превысила введённую сумму.
        return Math.Min(result, cashSum);
    }


    public override decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, bool useLastHighestCommission)
    {
        return CommissionByPaySum(commissions, paySum, openTime, out var _, useLastHighestCommission);
    }

    /// <summary>
    /// Расчет комиссии c НДС на основании суммы к оплате.
    /// </summary>
    /// <param name="useLastHighestCommission">Использовать последнюю комиссию, если сумма не попадает в диапазон.</param>
    /// <returns>Сумма комиссии.</returns>
    public override decimal CommissionByPaySum(IList<Commission> commissions, decimal totalSumReceived, DateTime openTime, out Commission comm, bool useLastHighestCommission)
    {
        var commissionResult = decimal.Zero;
        comm = GetRequiredCommission(commissions, totalSumReceived, openTime, useLastHighestCommission);
        if (comm != null)
        {
            // Определяем сумму комиссии из Sum
            if (comm.Sum != null)
            {
                commissionResult = comm.Sum.Value;
            }

            // Определяем сумму комиссии из Rate
            if (comm.Rate != null)
            {
                commissionResult = commissionResult + (totalSumReceived * comm.Rate.Value);
            }

            // Округляем комиссию
            commissionResult = RoundCommission(commissionResult, comm.RoundLeft, comm.RoundRight, comm.RoundGrain);

            // Округляем до минимальной комиссии
            if (comm.Min != null)
            {
                if (commissionResult < comm.Min.Value)
                {
                    commissionResult = Math.Max(commissionResult, comm.Min.Value);
                }
            }

            // Округляем до максимальной комиссии
            if (comm.Max != null)
            {
                if (commissionResult > comm.Max.Value)
                {
                    commissionResult = Math.Min(commissionResult, comm.Max.Value);
                }
            }
        }

        return commissionResult;
    }
}
