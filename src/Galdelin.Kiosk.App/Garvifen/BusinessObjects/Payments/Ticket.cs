/*
 * Holds a ticket as a numeric id with its text content.
 */
namespace Garvifen.BusinessObjects.Payments
{
    public class Ticket
    { 
        public long Id { get; set; }
        public string Content { get; set; }
    }
}
