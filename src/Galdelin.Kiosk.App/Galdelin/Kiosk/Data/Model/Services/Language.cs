/*
 * Maps the Languages table of id and optional name, which Translation rows reference through
 * LanguageId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services
{
    [Table("Languages")]
    public class Language
    {
        [Key]
        public int Id { get; set; }
        public string? Name { get; set; }
    }
}
