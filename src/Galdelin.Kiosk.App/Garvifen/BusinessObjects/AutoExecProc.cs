using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Класс для экземпляра автоматически выполняемой процедуры.
    /// </summary>
    [DataContract(Name = "AutoExecProc", Namespace = "")]
    public class AutoExecProc
    {
        /// <summary>
        /// Идентификатор связи между каталогом и процедурой (PK).
        /// </summary>
        [DataMember]
        public decimal AutoExecProcId { get; set; }
        
        /// <summary>
        /// Имя процедуры.
        /// </summary>
        [DataMember]
        public string AutoExecProcName { get; set; }

        /// <summary>
        /// Время до повторного выполнения в случае успешного выполнения .
        /// </summary>
        [DataMember]
        public decimal? NormalRestartFrequency { get; set; }

        /// <summary>
        /// Время до повторного выполнения в случае ошибки выполненния.
        /// </summary>
        [DataMember]
        public decimal? ErrorRestartFrequency { get; set; }

        /// <summary>
        /// Тип выполняемой процедуры.
        /// </summary>
        [DataMember]
        public int AutoExecProcType { get; set; }

        /// <summary>
        /// Дата начала выполнения.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Дата конца выполнения. (Пусто - без ограничений)
        /// </summary>
        [DataMember]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Несущий элемент времени повторного выполнения (Ошибка/Нормальная)
        /// </summary>
        [DataMember]
        public int RestartFrequencyType { get; set; }

        /// <summary>
        /// Требуемый объем информации о записи в журнал.
        /// </summary>
        [DataMember]
        public bool NeedDetailLog { get; set; }
    }
}
