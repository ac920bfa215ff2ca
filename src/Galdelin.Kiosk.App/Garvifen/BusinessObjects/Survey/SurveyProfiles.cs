using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey
{

    /// <summary> 
    /// Профили опросов
    /// </summary>
    [DataContract(Name = "SurveyProfiles", Namespace = "")]
    public class SurveyProfiles
    {
        /// <summary>
        /// Идентификатор профиля опроса
        /// </summary>
        [DataMember]
        public int SurveyProfileId { get; set; }

        /// <summary>
        /// Идентификатор пользовательского входа
        /// </summary>
        [DataMember]
        public int UserGroupProfileId { get; set; }

        /// <summary>
        /// Флаг - сделать этот выход опросом (отключение основной программы)
        /// </summary>
        [DataMember]
        public bool? IsOnlySurvey { get; set; }
    }
}
