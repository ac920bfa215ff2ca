/*
 * Tracks a base spending limit for a category: the maximum sum, an optional payment count and the
 * sum already used. The remaining sum is derived as maximum minus used.
 * GetAvaliablePayMaxWithoutSum clamps a negative remainder to zero and otherwise adds back an
 * amount supplied by the caller. UpdateUsedPayMaxForCommonCatrgory shifts the used sum by the
 * difference when one amount replaces another.
 */
namespace Garvifen.BusinessObjects
{
    public class CommonCategoryLimit
    {
        public CommonCategoryLimit() { }

        /// <summary>
        /// The used sum starts at 0 and is set separately.
        /// </summary>
        public CommonCategoryLimit(int commonCategoryId, decimal payMaxForCommonCatrgory, int? fMPaymentsCount)
        {
            CommonCategoryId = commonCategoryId;
            PayMaxForCommonCatrgory = payMaxForCommonCatrgory;
            FMPaymentsCount = fMPaymentsCount;
        }

        /// <summary>
        /// Идентификатор базового лимита
        /// </summary>
        public int CommonCategoryId { get; set; }

        /// <summary>
        /// Максимальная сумма за базовый лимит
        ///
        /// В БД PayMaxDay, для обратной совместимости оставлено PayMaxForCommonCatrgory
        /// </summary>
        public decimal PayMaxForCommonCatrgory { get; set; }

        /// <summary>
        /// Количество платежей за базовый лимит
        /// </summary>
        public int? FMPaymentsCount { get; set; }

        /// <summary>
        /// Использованная сумма за базовый лимит
        ///
        /// В БД PayMaxDayUsed, для обратной совместимости оставлено UsedPayMaxForCommonCatrgory
        /// </summary>
        public decimal UsedPayMaxForCommonCatrgory { get; set; }

        /// <summary>
        /// Can go negative when usage exceeds the maximum: a maximum of 1000 with 1200 used gives
        /// -200.
        /// </summary>
        public decimal AvaliablePayMaxForCommonCatrgory => PayMaxForCommonCatrgory - UsedPayMaxForCommonCatrgory;

        /// <summary>
        /// Получить максимально доступную сумму для проведения платежа по связке клинет и услуга (платёжный метод)
        /// </summary>
        /// <param name="usedLimit">Использованный лимит для данного клиента и приема платежей с текущего киоска</param>
        /// <returns></returns>
        public decimal GetAvaliablePayMaxWithoutSum(decimal? usedLimit = null)
        {
            // Example: maximum 1000, used 700, usedLimit 200 gives 300 + 200 = 500. With 1200 used
            // the result is 0 whatever usedLimit is. A remainder of exactly 0 returns usedLimit
            // itself.
            if (AvaliablePayMaxForCommonCatrgory < 0)
            {
                return 0;
            }

            return AvaliablePayMaxForCommonCatrgory + (usedLimit ?? 0);
        }

        public void UpdateUsedPayMaxForCommonCatrgory(decimal? oldValue, decimal? newValue)
        {
            // Nulls count as 0. Old 100 and new 250 add 150; old null and new 80 add 80; old 80
            // and new null subtract 80. Nothing clamps the result, so the used sum can fall below
            // zero.
            UsedPayMaxForCommonCatrgory += ((newValue ?? 0) - (oldValue ?? 0));
        }

    }
}
