using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.Base
{
    /// <summary>
    /// Базовый класс запроса на метод автоопроса
    /// </summary>
    public abstract class BasePollRequest : IBasePollRequest
    {
        /// <summary>
        /// Идентификатор платежа. Не используется, если в запросе задан <see cref="PayIds"/>
        /// </summary>
        public long PayId { get; set; }

        /// <summary>
        /// Множество идентификаторов платежей. Если это свойство задано, то свойство <see cref="PayId"/>
        /// в запросе не используется. 
        /// </summary>
        /// <remarks>
        /// Если это свойство задано, то в ответ (<see cref="BasePollResponce"/>) на текущий запрос (на данный момент
        /// это касается только метода <c>CheckClientConfirmation</c>) в свойстве <see cref="BasePollResponce.ClientCnsId"/>
        /// будет возвращён идентификатор платежа, для которого подтверждение от клиента получено.
        /// </remarks>
        public IEnumerable<long> PayIds { get; set; }
    }
}
