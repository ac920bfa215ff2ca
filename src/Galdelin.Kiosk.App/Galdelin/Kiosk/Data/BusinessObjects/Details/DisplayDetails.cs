/*
 * Holds one attribute row for a details page: raw key and value, optional sort order, a
 * human-readable key, a uid, and a flag limiting the row to the full details view. A row is built
 * either from explicit values or from a Variable, whose matching fields are copied one for one.
 */
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Data.BusinessObjects.Details
{
    /// <summary>
    ///  Класс для полного отображения на странице Детали брони/ОДС 
    /// </summary>
    public class DisplayDetails
    {
        /// <summary>
        /// Название атрибута
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Значение атрибута
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Порядок атрибута
        /// </summary>
        public int? SortOrder { get; set; }

        /// <summary>
        /// Вариабел
        /// </summary>
        public int? Uid { get; set; }

        /// <summary>
        /// Ключ с человекочитаемым наименовнием
        /// </summary>
        public string DisplayKey { get; set; }

        /// <summary>
        /// Показывать только в полной версии детали оплаты
        /// </summary>
        public bool? ShowOnlyOnFullDetails { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="sortOrder"></param>
        public DisplayDetails(string key, string value, int? sortOrder = null, string displayKey = null, int? uid = null, bool? showOnlyOnFullDetails = null)
        {
            // The optional parameters default to null, so a row built from just a key and value
            // has no order, display key, uid or flag.
            Key = key;
            Value = value;
            SortOrder = sortOrder;
            DisplayKey = displayKey;
            Uid = uid;
            ShowOnlyOnFullDetails = showOnlyOnFullDetails;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="value"></param>
        public DisplayDetails(Variable variable, string value = null)
        {
            Key = variable.Name;
            // Any non-null value argument is kept as given. Only a null argument falls back to the
            // variable's own value converted to text.
            Value = value ?? variable.Value.ToString();
            SortOrder = variable.SortOrder;
            // The display key is copied from the variable's KeyDislayValue member.
            DisplayKey = variable.KeyDislayValue;
            Uid = variable.Uid;
            ShowOnlyOnFullDetails = variable.ShowOnlyOnFullDetails;
        }
    }
}
