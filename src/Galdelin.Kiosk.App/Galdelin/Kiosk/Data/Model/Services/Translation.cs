/*
 * Maps the Translations table: a localized value for a sub-item of a service in one language.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("Translations")]
public class Translation
{
    /// <summary>
    /// SubItem value for rows that hold a translated name.
    /// </summary>
    public const string NameSubItem = "Name";

    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public int LanguageId { get; set; }
    [ForeignKey("LanguageId")]
    public Language Language { get; set; } = null!;

    public int TranslationId { get; set; }

    public int? ServiceId { get; set; }
    [ForeignKey("ServiceId")]
    public Service? Service { get; set; }

    public string? SubItem { get; set; }

    public string? Value { get; set; }
}
