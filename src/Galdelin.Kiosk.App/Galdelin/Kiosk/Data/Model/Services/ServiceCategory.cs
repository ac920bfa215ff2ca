/*
 * Maps the ServiceCategories table of provider categories; Service references a row through
 * ServiceCategoryId, and a category may point to a common category.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("ServiceCategories")]
public class ServiceCategory
{
    [Key]
    public int Id { get; set; }

    /// <summary> Описание категории поставщика услуг: мобильный оператор, спортивный букмекер и т.п. </summary>
    public string? ServiceCategoryName { get; set; }

    /// <summary> id общей категории (если не задано, то самой категорией является текущая) </summary>
    public int? CommonServiceCategoryId { get; set; }

    /// <summary> Начисляемое количество f-m платежей</summary>
    public int? FmPaymentsCount { get; set; }
}
