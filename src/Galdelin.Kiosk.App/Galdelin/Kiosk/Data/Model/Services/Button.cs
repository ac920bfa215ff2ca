/*
 * Maps the Buttons table: a menu button in a service group, with a name, translations, five
 * optional image references, an optional parent button and links to services. Buttons nest through
 * ParentButtonId. Services attach either directly or through the ServicesXButtons link rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("Buttons")]
public class Button
{
    [Key]
    public int Id { get; set; }

    public int ServiceGroupId { get; set; }

    public string? Name { get; set; }
    public int? NameLanguageId { get; set; }
    /// <summary>
    /// Not stored, because NotMapped excludes it, so any translations here are filled by code
    /// outside the mapping.
    /// </summary>
    [NotMapped]
    public List<Translation>? NameTranslations { get; set; }
    public bool Activated { get; set; }

    public bool ShowWithoutChildren { get; set; }

    public int TypeId { get; set; }

    public int? ImageId { get; set; }

    /// <summary>
    /// Each image has its own nullable key and navigation pair, so any of the five images may be
    /// absent on its own.
    /// </summary>
    [ForeignKey("ImageId")]
    public Content? Image { get; set; }

    public int? NormalImageId { get; set; }

    [ForeignKey("NormalImageId")]
    public Content? NormalImage { get; set; }

    public int? HotImageId { get; set; }

    [ForeignKey("HotImageId")]
    public Content? HotImage { get; set; }

    public int? UnivarsalImageId { get; set; }

    [ForeignKey("UnivarsalImageId")]
    public Content? UnivarsalImage { get; set; }

    public int? TopButtonImageId { get; set; }

    [ForeignKey("TopButtonImageId")]
    public Content? TopButtonImage { get; set; }
    /// <summary>
    /// Self-reference to another button; a null value leaves the button without a parent.
    /// </summary>
    public int? ParentButtonId { get; set; }
    [ForeignKey("ParentButtonId")]
    public Button? ParentButton { get; set; }
    public Guid? Hash { get; set; }
    public string? SearchKeys { get; set; }

    /// <summary>
    /// Both lists start as null rather than empty, so callers must test for null before iterating.
    /// </summary>
    public List<Service>? Services { get; set; } = null;
    public List<ServicesXButtons>? ServicesXButtons { get; set; } = null;
}
