/*
 * Maps the Contents table: a required path and hash per id, which buttons and services reference
 * as images.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services
{
    [Table("Contents")]
    public class Content
    {
        [Key]
        public int Id { get; set; }
        public string Path { get; set; } = null!;
        public string Hash { get; set; } = null!;
    }
}
