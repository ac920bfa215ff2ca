/*
 * Maps the Ratings table of customer ratings: a type, required data, optional client data, the
 * rating time and a send time that stays null until stored.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Data.Model.Rating
{
    [Table("Ratings")]
    public class Rating
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [Required]
        public RatingType RatingType { get; set; }
        [Required]
        public string Data { get; set; } = null!;
        public string? ClientData { get; set; }
        [Required]
        public DateTime RatedIn { get; set; }
        public DateTime? TimeSent { get; set; }
    }
}
