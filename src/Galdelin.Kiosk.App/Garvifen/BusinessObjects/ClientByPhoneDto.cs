/*
 * Pairs a phone number with a payment id; the trailing notes name the column each value maps to.
 */
namespace Garvifen.BusinessObjects
{
    public class ClientByPhoneDto
    {
        /// <summary>
        /// Номер телефона
        /// </summary>
        public string Phone { get; set; }    // Sprav_Phone

        /// <summary>
        /// Id
        /// </summary>
        public long PayId { get; set; }      // Pay_ID
    }
}
