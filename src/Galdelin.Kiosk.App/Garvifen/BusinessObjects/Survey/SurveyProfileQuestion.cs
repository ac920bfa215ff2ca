/*
 * Links one survey profile to one question by their ids, so a profile with several questions needs
 * one instance per pair. Both ids are non-nullable and default to 0.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey
{

    /// <summary> 
    /// профили вопросов для опросов
    /// </summary>
    [DataContract(Name = "SurveyProfileQuestion", Namespace = "")]
    public class SurveyProfileQuestion
    {
        /// <summary>
        /// Идентификатор профиля опроса
        /// </summary>
        [DataMember]
        public int SurveyProfileId { get; set; }

        /// <summary>
        /// Идентификаторы вопросов
        /// </summary>
        [DataMember]
        public int SurveyQuestionId { get; set; }

        public SurveyProfileQuestion()
        {
        }
    }
}
