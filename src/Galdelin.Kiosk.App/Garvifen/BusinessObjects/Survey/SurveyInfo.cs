/*
 * Pairs one survey question with its list of answers so that they travel together as a data
 * contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey
{

    /// <summary> 
    /// информация о опросе 
    /// </summary>
    [DataContract(Name = "SurveyInfo", Namespace = "")]
    public class SurveyInfo
    {  
        public SurveyInfo()
        {
            // A new instance starts with an empty answer list. The data contract serializer
            // creates objects without calling this constructor, so an answer list that is absent
            // from the data stays null.
            SurveyAnswers = new List<SurveyAnswer>();
        }

        /// <summary> 
        /// Свойство. Вопрос
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private SurveyQuestion surveyQuestion = null;

        /// <summary> 
        /// Свойство. Вопрос
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public SurveyQuestion SurveyQuestion { get; set; } 

        [DataMember(EmitDefaultValue = false)]
        private List<SurveyAnswer> surveyAnswers = null;
        /// <summary> 
        /// Свойство. Ответы
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<SurveyAnswer> SurveyAnswers
        {
            get { return surveyAnswers; }
            set { surveyAnswers = value; }
        }
    }
}
