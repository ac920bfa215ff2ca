/*
 * Names a survey profile and records the kiosks it applies to, either as an array of identifiers
 * or in the KioskTmp text field.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Survey
{

    /// <summary> 
    /// связь профиля опроса и касс
    /// </summary>
    [DataContract(Name = "SurveyKioskProfile", Namespace = "")]
    public class SurveyKioskProfile
    {
        /// <summary>
        /// Идентификатор профиля опроса
        /// </summary>
        [DataMember]
        public int? SurveyKioskProfileId { get; set; }

        /// <summary>
        /// Название профиля опроса
        /// </summary>
        [DataMember]
        public string ProfileName { get; set; }

        /// <summary>
        /// Идентификаторы касс
        /// </summary>
        [DataMember]
        public string[] Kiosks { get; set; }

        /// <summary>
        /// Временное поле, которое может содержать идентификаторы касс
        /// </summary>
        [DataMember]
        public string KioskTmp { get; set; }
        public SurveyKioskProfile()
        {
        }

        /// <summary>
        /// Fills only the id, the name and KioskTmp; Kiosks stays null. The int argument widens to
        /// int?, so an instance built here always has an id, while the parameterless constructor
        /// leaves it null.
        /// </summary>
        public SurveyKioskProfile(int surveyKioskProfileId, string profileName, string kioskTmp)
            : this()
        {
            this.SurveyKioskProfileId = surveyKioskProfileId;
            this.ProfileName = profileName;
            KioskTmp = kioskTmp;
        }
    }
}
