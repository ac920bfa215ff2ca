/*
 * Describes a service-group button: its ids, group and parent button, name, activity and display
 * flags, five image slots, search keys, language data, linked service ids and a Guid hash. It is
 * marked both Serializable and DataContract, and every property carries [DataMember], so all of
 * them travel in data contracts. Unlike most contracts here, it sets no name or namespace, so the
 * serializer derives both from the class and its CLR namespace. Renaming or moving the class
 * therefore changes its wire form.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Garvifen.BusinessObjects.Media;

namespace Garvifen.Common.BusinessObjects
{
    /// <summary>
    /// Информация о группах услуг
    /// </summary>
    [Serializable]
    [DataContract]
    public class ButtonInfo
    {
        /// <summary>
        /// ИД кнопки
        /// </summary>
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// ИД группы
        /// </summary>
        [DataMember]
        public decimal GroupId { get; set; }

        /// <summary>
        /// Название кнопки
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Кнопка активна или нет
        /// </summary>
        [DataMember]
        public bool Activated { get; set; }

        /// <summary>
        /// Показывать кнопку без дочерних групп услуг
        /// </summary>
        [DataMember]
        public bool ShowWithoutChilds { get; set; }

        [DataMember]
        public int TypeID { get; set; }

        [DataMember]
        public Multimedia UniversalImage { get; set; }

        [DataMember]
        public Multimedia TopButtonImage { get; set; }

        [DataMember]
        public Multimedia NormalImage { get; set; }

        [DataMember]
        public Multimedia HotImage { get; set; }

        [DataMember]
        public Multimedia LogoImage { get; set; }

        /// <summary>
        /// ИД родительской группы
        /// </summary>
        [DataMember]
        public int? ParentButtonId { get; set; }

        /// <summary>
        /// Хэш кнопки
        /// </summary>
        [DataMember]
        public Guid Hash { get; set; }

        [DataMember]
        public string SearchKeys { get; set; }

        [DataMember]
        public ServiceLanguageDictionaryParam Language { get; set; }

        /// <summary>
        /// A list of service ids tied to this button; it is null unless set, since nothing here
        /// creates it.
        /// </summary>
        [DataMember]
        public List<int> ServiceIds { get; set; }

        /// <summary>
        /// Строковое представление
        /// </summary>
        /// <returns>Название кнопки</returns>
        public override string ToString()
        {
            // Returns the caption only, or null when Name is unset.
            return Name;
        }
    }
}
