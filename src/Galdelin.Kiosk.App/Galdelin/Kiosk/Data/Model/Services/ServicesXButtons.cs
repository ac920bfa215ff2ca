/*
 * Each row pairs one ServiceId with one ButtonId and carries both navigations, so a service can
 * appear on many buttons and a button can list many services.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

/// <summary>
/// Описывает связку между кнопкой и услугой, привязанной к ней (таблица ServicesXButtons)
/// </summary>
[Table("ServicesXButtons")]
public class ServicesXButtons
{
    [Required]
    public int ServiceId { get; set; }
    public Service Service { get; set; } = null!;
    [Required]
    public int ButtonId { get; set; }
    public Button Button { get; set; } = null!;
}
