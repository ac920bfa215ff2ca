/*
 * Holds the shared rules of both processors: picking the fee tier for an amount, finding a lower
 * tier, checking date and time windows, and rounding. Tiers are checked in list order, so that
 * order decides which tier wins. Both processors call these, and the tax-inclusive one also uses
 * `GetCommissionForLess` to walk down the tiers.
 */
using System.Linq;

namespace Galdelin.Kiosk.Processing.Commissions;

using Galdelin.Kiosk.Data.Model.Services;
using Garvifen.BusinessObjects;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class CommissionProcessorBase
{
    public abstract decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, bool useLastHighestCommission);
    public abstract decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, out Commission commission, bool useLastHighestCommission);
    public abstract decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, bool useLastHighestCommission);
    public abstract decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, out Commission commission, bool useLastHighestCommission);

    /// <summary>
    /// Returns the first tier in list order whose windows and inclusive amount bounds hold. A null
    /// or empty list, or no match, gives null.
    /// </summary>
    public Commission GetRequiredCommission(IList<Commission> commissions, decimal totalSumReceived, DateTime openTime, bool useLastHighestCommission)
    {
        Commission resultComission = null;

        if (commissions != null)
        {
            var openTimeSec = openTime.TimeOfDay.TotalSeconds;
            foreach (var comm in commissions)
            {
                if (!IsComissionInDateTimeRange(comm, openTime, openTimeSec))
                {
                    continue;
                }

                if (comm.AmountFrom != null)
                {
                    if (totalSumReceived < comm.AmountFrom.Value)
                    {
                        continue;
                    }
                }

                if (comm.AmountTo != null)
                {
                    if (totalSumReceived > comm.AmountTo.Value)
                    {
                        // Если сумма комиссии не попадает в диапазон, но нам нужна самая больше комиссия - сохраняем её
                        if (useLastHighestCommission)
                        {
                            resultComission = comm;
                        }

                        continue;
                    }
                }

                resultComission = comm;

                break;
            }
        }

        return resultComission;
    }

    public Commission GetCommissionForLess(IList<Commission> commissions, decimal totalSumReceived, DateTime openTime)
    {
        if (commissions != null)
        {
            var openTimeSec = openTime.TimeOfDay.TotalSeconds;
            // Only tiers whose `AmountTo` is below the sum are kept, and a null `AmountTo` never
            // passes. The highest `AmountFrom` comes first, and a null `AmountFrom` sorts last.
            var sortedCommissions = commissions
                .OrderByDescending(o => o.AmountFrom)
                .Where(o => IsComissionInDateTimeRange(o, openTime, openTimeSec) && o.AmountTo < totalSumReceived)
                .AsEnumerable();

            return sortedCommissions.FirstOrDefault();
        }

        return null;
    }

    /// <summary>
    /// Date bounds compare the full timestamp, and time bounds compare seconds since midnight, all
    /// inclusive. A window with `TimeFrom` later than `TimeTo` can never match.
    /// </summary>
    public static bool IsComissionInDateTimeRange(Commission comm, DateTime openTime, double openTimeSec)
    {
        if (comm.DateFrom != null && openTime < comm.DateFrom)
        {
            return false;
        }

        if (comm.DateTo != null && openTime > comm.DateTo)
        {
            return false;
        }

        if (comm.TimeFrom != null)
        {
            var commTimeFromSec = comm.TimeFrom.Value.TimeOfDay.TotalSeconds;
            if (openTimeSec < commTimeFromSec)
            {
                return false;
            }
        }

        if (comm.TimeTo != null)
        {
            var commTimeToSec = comm.TimeTo.Value.TimeOfDay.TotalSeconds;
            if (openTimeSec > commTimeToSec)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// With a grain, a remainder of at least half a grain rounds up, and less rounds down unless
    /// `RoundRight` is set; `RoundLeft` forces down. E.g. grain 0.5: 1.3 gives 1.5 and 1.1 gives
    /// 1.0. Without a grain, the value is rounded to two decimals using `Math.Round`'s default
    /// to-even midpoint rule.
    /// </summary>
    protected decimal RoundCommission(decimal commission, bool? roundLeft, bool? roundRight, decimal? roundGrain)
    {
        int roundThreshold = 2;

        decimal resultCommission;

        // Проверка: осуществлять округление или нет
        if ((roundGrain != null) && (roundGrain.Value > 0))
        {
            // Округляем комиссию
            var baseCommission = (int)(commission / roundGrain);
            var modCommission = commission % roundGrain.Value;

            if ((modCommission != 0))
            {
                var pmodCommission = roundGrain / modCommission;
                // Проверяем попадает ли округляемое в  то что округлять не надо
                if ((pmodCommission <= roundThreshold) || ((roundRight.HasValue) && (roundRight.Value)))
                {
                    // на повышение есть указание
                    if ((!roundLeft.HasValue) || (!roundLeft.Value))
                    {
                        resultCommission = (baseCommission*roundGrain.Value) + roundGrain.Value;
                    }
                    else
                    {
                        resultCommission = (baseCommission*roundGrain.Value);
                    }
                }
                else
                {
                    // на понижение есть указание
                    resultCommission = (baseCommission*roundGrain.Value);
                }
            }
            else
            {
                // на понижение есть указание
                resultCommission = (baseCommission*roundGrain.Value);
            }
        }
        else
        {
            // проверка а не надо ли округлить до еще до сотой доли
            resultCommission = Math.Round(commission, 2);
        }
        return resultCommission;
    }

    public decimal AdditionalCommission(IList<Variable> vars)
    {
        // Gives 1 only when a `send_sms` variable is present and its value prints as "1"; a null
        // list gives 0.
        var v = vars?.FirstOrDefault(o => o.Name == "send_sms");
        if ((v != null) && ((v.Value).ToString().Equals("1")))
        {
            return 1;
        }
        return 0;
    }
}
