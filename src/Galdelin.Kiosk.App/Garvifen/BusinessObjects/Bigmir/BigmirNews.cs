/*
 * Serializable pair of a news category name and a news text. The data contract is built from the
 * private fields, so their names rather than the property names become the element names, and
 * renaming a field breaks existing payloads.
 */
namespace Garvifen.BusinessObjects.Bigmir
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Новости
    /// </summary>
    [DataContract(Name = "BigmirNews", Namespace = "")]
    public class BigmirNews
    {
        /// <summary>
        /// Наименование категории
        /// </summary>
        [DataMember]
        private string categoryName;

        /// <summary>
        /// Текст новости
        /// </summary>
        [DataMember]
        private string newsText;

        /// <summary>
        /// Leaves both strings null until the properties are set.
        /// </summary>
        public BigmirNews()
        {
        }

        /// <summary>
        /// Stores both values as given, with no null or empty checks.
        /// </summary>
        public BigmirNews(string categoryName, string newsText)
        {
            this.categoryName = categoryName;
            this.newsText = newsText;
        }

        /// <summary>
        /// Наименование категории
        /// </summary>
        public string CategoryName
        {
            get { return categoryName; }
            set { categoryName = value; }
        }

        /// <summary>
        /// Текст новости
        /// </summary>
        public string NewsText
        {
            get { return newsText; }
            set { newsText = value; }
        }
    }
}
