/*
 * Holds a client's full name together with one text field for their registration code.
 */
namespace Garvifen.BusinessObjects
{
    public class ClientInfo
    {
        /// <summary>
        /// ФИО
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// ОКПО или ИНН
        /// </summary>
        public string Okpo { get; set; }
    }
}
