/*
 * A saved payment of the bank's client, as its "name=value;" property string.
 */
namespace Garvifen.BusinessObjects.MyBnk.Data
{
    public class BnkServiceTemplate
    {
        public string Properties { get; set; }
    }
}
