/*
 * Describes a user entry profile for surveys: its id, its name and a flag that turns the entry
 * into a survey only.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey
{
    /// <summary> 
    /// профили вхдов пользователя
    /// </summary>
    [DataContract(Name = "SurveyUserProfile", Namespace = "")]
    public class SurveyUserProfile
    {
        /// <summary>
        /// Идентификатор пользовательского входа
        /// </summary>
        [DataMember]
        public int? UserGroupProfileId { get; set; }

        /// <summary>
        /// Название пользовательского входа
        /// </summary>
        [DataMember]
        public string UserGroupProfileName { get; set; }

        /// <summary>
        /// Флаг - сделать этот выход опросом (отключение основной программы)
        /// </summary>
        [DataMember]
        public bool IsOnlySurvey { get; set; }
        public SurveyUserProfile()
        {
        }

        /// <summary>
        /// Sets all three fields. Because the int id widens to int?, an instance built here never
        /// has a null UserGroupProfileId, while the parameterless constructor leaves it null and
        /// IsOnlySurvey false.
        /// </summary>
        public SurveyUserProfile(int userGroupProfileId, string userGroupProfileName, bool isOnlySurvey):this()
        {
            UserGroupProfileId = userGroupProfileId;
            UserGroupProfileName = userGroupProfileName;
            IsOnlySurvey = isOnlySurvey;
        }
    }
}
