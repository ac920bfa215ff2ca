/*
 * Holds the limits, commission terms and resulting totals for one payment, all filled through the
 * constructor. Only PayMin and PayMax can be changed afterwards; the currency, commission and
 * total values are read-only. The totals are stored as given and are not recomputed from the
 * commission terms here, so callers must pass consistent values.
 */
namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Расширенная информация по платежу
    /// </summary>
    public class PaymentInfo
    {
        /// <summary>
        /// The nullable limit and commission fields may be null when no value is known. The three
        /// totals and the commission id are plain decimals and always hold a value.
        /// </summary>
        private decimal? payMin;
        private decimal? payMax;
        private string currShortName;
        private decimal? commRate;
        private decimal? commSum;
        private decimal? commSumMin;
        private decimal? commSumMax;
        private decimal totalCommSum;
        private decimal totalPaySum;
        private decimal totalCashSum;
        private decimal comissionId;

        /// <summary>
        /// comissionId defaults to 0 when omitted, so CommissionId reads 0 for callers that use the
        /// ten-argument form.
        /// </summary>
        public PaymentInfo(decimal? payMin, decimal? payMax, string currShortName, decimal? commRate, decimal? commSum, decimal? commSumMin, decimal? commSumMax, decimal totalCommSum, decimal totalPaySum, decimal totalCashSum, decimal comissionId = 0)
        {
            this.payMin = payMin;
            this.payMax = payMax;
            this.currShortName = currShortName;
            this.commRate = commRate;
            this.commSum = commSum;
            this.commSumMin = commSumMin;
            this.commSumMax = commSumMax;
            this.totalCommSum = totalCommSum;
            this.totalPaySum = totalPaySum;
            this.totalCashSum = totalCashSum;
            this.comissionId = comissionId;
        }

        /// <summary>
        /// Минимальная сумма платежа
        /// </summary>
        public decimal? PayMin
        {
            get { return payMin; }
            // PayMin and PayMax have the only setters in the class, so limits can be changed after
            // construction without touching the totals.
            set { payMin = value; }
        }
        /// <summary>
        /// Максимальная сумма платежа
        /// </summary>
        public decimal? PayMax
        {
            get { return payMax; }
            set { payMax = value; }
        }
        /// <summary>
        /// Краткое имя валюты
        /// </summary>
        public string CurrencyShortName
        {
            get { return currShortName; }
        }
        /// <summary>
        /// Размер комиссии. Может быть как процентом, так и абсолютным значением.
        /// </summary>
        public decimal? CommRate
        {
            // Nothing in this object records whether the rate is a percentage or an absolute
            // amount.
            get { return commRate; }
        }
        /// <summary>
        /// Абсолютное значение комиссии.
        /// </summary>
        public decimal? CommSum
        {
            get { return commSum; }
        }
        /// <summary>
        /// Мимимальное значение комиссии.
        /// </summary>
        public decimal? CommSumMin
        {
            get { return commSumMin; }
        }
        /// <summary>
        /// Максимальное значение комиссии.
        /// </summary>
        public decimal? CommSumMax
        {
            get { return commSumMax; }
        }
        /// <summary>
        /// Итоговая сумма комиссии
        /// </summary>
        public decimal TotalCommSum
        {
            get { return totalCommSum; }
        }
        /// <summary>
        /// Итоговая сумма платежа
        /// </summary>
        public decimal TotalPaySum
        {
            get { return totalPaySum; }
        }
        /// <summary>
        /// Итоговая сумма к оплате
        /// </summary>
        public decimal TotalCashSum
        {
            get { return totalCashSum; }
        }
        /// <summary>
        /// Идентификатор комиссии по услуге
        /// </summary>
        public decimal CommissionId
        {
            get { return comissionId; }
        }
    }
}
