/*
 * Event arguments for the payment flow. PaymentEventArgs passes a PaymentInfo with limits,
 * commission and totals to handlers. NeedCompletePaymentArgs asks handlers to finish the payment,
 * giving a reason and a force flag.
 */
namespace Garvifen.BusinessObjects.Payments
{

    /// <summary>
    /// Информация по активной оплате
    /// </summary>
    public class PaymentEventArgs : EventArgs
    {
        private PaymentInfo payInfo;

        /// <summary>
        /// Создает экземпляр информации
        /// </summary>
        /// <param name="payInfo">информация по платежу</param>
        public PaymentEventArgs(PaymentInfo payInfo)
        {
            // The reference is kept as is; null is not rejected.
            this.payInfo = payInfo;
        }
        /// <summary>
        /// Информация по платежу
        /// </summary>
        public PaymentInfo PaymentInfo
        {
            get { return this.payInfo; }
        }
    }
    /// <summary>
    /// Необходимо завершить платеж
    /// </summary>
    public class NeedCompletePaymentArgs : EventArgs
    {
        /// <summary>
        /// Причина завершения платежа
        /// </summary>
        public string Reason { get;}
        /// <summary>
        /// Принудительное завершение
        /// </summary>
        public bool Force { get;}


        /// <summary>
        /// Force defaults to false. Both values are get-only and fixed once constructed.
        /// </summary>
        public NeedCompletePaymentArgs(string reason, bool force = false)
        {
            Force = force;
            Reason = reason;
        }
    }
}
