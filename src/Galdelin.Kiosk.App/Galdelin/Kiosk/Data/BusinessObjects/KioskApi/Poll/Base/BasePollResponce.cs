using System.Collections.Generic;

using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.Base
{
    /// <summary>
    /// Базовый класс ответа на метод автоопроса
    /// </summary>
    public abstract class BasePollResponce : IBasePollResponce
    {
        /// <summary>
        /// Признак подтверждения клиентом в новой идетификации
        /// </summary>
        public virtual bool ClientConfirmed { get; set; }

        /// <summary>
        /// Код клиента Cns в новой идетификации
        /// </summary>
        public virtual long ClientCnsId { get; set; }

        /// <summary>
        /// Нужно ли выбрать другой метод
        /// </summary>
        public virtual bool NeedSelectOtherMethod { get; set; }

        /// <summary>
        /// Список переменных для сортировки по типу клиента в новой идетификации
        /// </summary>
        public virtual List<Variable> Variables { get; set; }

        /// <inheritdoc />
        public bool NeedEndPoll { get; set; }
    }
}
