using Garvifen.BusinessObjects.Media;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey
{
    /// <summary> 
    /// Ответ на вопрос опроса
    /// </summary>
    [DataContract(Name = "SurveyAnswer", Namespace = "")]
    public class SurveyAnswer
    {
        /// <summary>
        /// Идентификатор ответа
        /// </summary>
        [DataMember]
        public int AnswerID { get; set; }

        /// <summary>
        /// Идентификатор вопроса
        /// </summary>
        [DataMember]
        public int QuestionID { get; set; }

        /// <summary>
        /// Текст ответа
        /// </summary>
        [DataMember]
        public string AnswerText { get; set; }

        /// <summary>
        /// Изображение в обычном состоянии
        /// </summary>
        [DataMember]
        public Multimedia NormalImage { get; set; }

        /// <summary>
        /// Изображение в нажатом состоянии
        /// </summary>
        [DataMember]
        public Multimedia PressedImage { get; set; }

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        [DataMember]
        public int? SortOrder { get; set; }

        /// <summary>
        /// Идентификатор следующего вопроса
        /// </summary>
        [DataMember]
        public int? NextQuestionId { get; set; }
    }
}
