using System;

namespace Garvifen.BusinessObjects.Statistic
{
    /// <summary>
    /// Статистика по всем услугам на кассе за определенный период
    /// </summary>
    public class ServiceStatistic
    {
        /// <summary>
        /// ID записи о статистики по услуге
        /// </summary>
        public int ServiceStatisticId { get; set; }

        /// <summary>
        /// Тип сервиса статистики: PaymentStatisticService, TerminalStatisticService, SurveyResultsStatisticService и другие
        /// </summary>
        public int ServiceStatisticType { get; set; }

        /// <summary>
        /// ID услуги
        /// </summary>
        public int ServiceId { get; set; }

        /// <summary>
        /// ID кнопки
        /// </summary>
        public int? ButtonId { get; set; }

        /// <summary>
        /// ID группы услуг
        /// </summary>
        public int? ServiceGroupId { get; set; }

        /// <summary>
        /// Является ли услуга популярной
        /// </summary>
        public bool IsMultiContext { get; set; }

        /// <summary>
        /// Подсчет количества переходов на услугу
        /// </summary>
        public int NumberOfTransitions { get; set; }

        /// <summary>
        /// Подсчет количества транзакций по услуге
        /// </summary>
        public int NumberOfTransactions { get; set; }

        /// <summary>
        /// Возвращается дата последней отправки статистики
        /// </summary>
        public DateTime? LastSendDate { get; set; }

        /// <summary>
        /// Возвращает дату начала сбора статистики
        /// </summary>
        public DateTime StartOfStatisticCollection { get; set; }

        /// <summary>
        /// Флаг, указывающий, надо ли отправить статистику в автоматическом режиме
        /// </summary>
        public bool NeedToSend { get; set; }
    }
}
