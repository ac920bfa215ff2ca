/*
 * Describes one survey question: its text, how its answers are laid out and evaluated, and the
 * answer list. Answers has no initializer and stays null until it is assigned.
 */
using Garvifen.BusinessObjects.Survey;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey 
{
    /// <summary> 
    /// Вопрос опроса
    /// </summary>
    [DataContract(Name = "SurveyQuestion", Namespace = "")] 
    public class SurveyQuestion
    {   
        /// <summary>
        /// Идентификатор вопроса
        /// </summary>
        [DataMember]
        public int QuestionId { get; set; }

        /// <summary>
        /// Текст вопроса
        /// </summary>
        [DataMember]
        public string QuestionText { get; set; }
        /// <summary>
        /// Тип макета в котором отображать вопросы
        /// </summary>
        [DataMember]
        public AnswerTypeEnum LayoutType { get; set; }
        /// <summary>
        /// Метод расчета ответа опроса
        /// </summary>
        [DataMember]
        public AnswerMethodEnum LayoutMethod { get; set; }
        /// <summary>
        /// Ответы
        /// </summary>
        [DataMember]
        public List<SurveyAnswer> Answers { get; set; }
        
        /// <summary>
        /// Joins the id and the text into one line. For example, id 7 and text "Rate us" give
        /// "Вопрос № 7, Текст:Rate us", and a null text leaves nothing after the colon.
        /// </summary>
        public override string ToString()
        {
            return $"Вопрос № {QuestionId}, Текст:{QuestionText}";
        }
    }
}
