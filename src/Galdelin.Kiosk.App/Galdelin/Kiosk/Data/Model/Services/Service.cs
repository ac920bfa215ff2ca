/*
 * Maps the Services table, the central payable service: names and translations, payment limits,
 * check templates, priorities, flags and image references. Each service belongs to one
 * ServiceGroup, one Provider and one Currency. It may hang under a button through ParentButtonId,
 * or link to further buttons and groups through ServicesXButtons and ServicesXServiceGroups rows.
 * Commissions and ServiceParams are child rows keyed by ServiceId, and Rate is the one-to-one
 * ServiceRate sharing the service id. Members marked NotMapped live only in memory.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Services;

[Table("Services")]
[System.Diagnostics.DebuggerDisplay("{Id}")]
public class Service
{
    [Key]
    public int Id { get; set; }
    /// <summary>
    /// Foreign key of the Button navigation below; null when the service has no parent button.
    /// </summary>
    public int? ParentButtonId { get; set; }
    [ForeignKey("ParentButtonId")]
    public Button? Button { get; set; }
    public string? Name { get; set; }
    public int? NameLanguageId { get; set; }
    /// <summary>
    /// Not stored, because NotMapped excludes it, so its contents come from code outside the
    /// mapping.
    /// </summary>
    [NotMapped]
    public List<Translation>? NameTranslations { get; set; }

    public string? Hash { get; set; }

    public bool IntegrityData { get; set; }

    public string? SearchKeys { get; set; }

    public string? EntryPage { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// Required key to Currency; the navigation is declared with null!, so it holds a value only
    /// when loaded.
    /// </summary>
    public int CurrencyId { get; set; }

    [ForeignKey("CurrencyId")]
    public Currency Currency { get; set; } = null!;

    /// <summary>
    /// PayMin and PayMax are both nullable, so either limit may be absent; PayMaxVerified is a
    /// separate ceiling next to VerificationAllowed.
    /// </summary>
    public decimal? PayMin { get; set; }

    public decimal? PayMax { get; set; }

    public decimal? PayMaxVerified { get; set; }

    public bool VerificationAllowed { get; set; }

    public string? CheckTemplate { get; set; }

    public string? ProblemCheckTemplate { get; set; }

    public bool OnlineValidation { get; set; }

    public int? MinFirstBill { get; set; }

    public bool Activated { get; set; }

    /// <summary>
    /// These nullable flags have three states, so code must treat null apart from false.
    /// </summary>
    public bool? NotUse { get; set; }

    public int? GroupPriority { get; set; }

    public int? MainPriority { get; set; }

    public int? NewPriority { get; set; }

    public bool? InTechnicalBrake { get; set; }

    public bool? NeedPhoneConfirmation { get; set; }

    public decimal? MaxNonIdentifiedSum { get; set; }

    public bool? AllowDuplicatesPayments { get; set; }

    public int? ValidationTimeout { get; set; }

    public int? ServiceCategoryId { get; set; }

    public int? NfcPriority { get; set; }

    public bool? IsPayoutService { get; set; }
    public bool? IsChewed { get; set; }
    public bool? IsExcludedFromCart { get; set; }
    public Position Position { get; set; }
    public int ServiceGroupId { get; set; }
    [ForeignKey("ServiceGroupId")]
    public ServiceGroup ServiceGroup { get; set; } = null!;

    public int ProviderId { get; set; }

    [ForeignKey("ProviderId")]
    public Provider Provider { get; set; } = null!;

    public List<Translation>? Translations { get; set; }

    public List<ServiceParam>? ServiceParams { get; set; }
    public int? Importance { get; set; }
    /// <summary>
    /// Version limits are kept as strings; comparing them as text would put 1.10 before 1.9.
    /// </summary>
    public string? MinAppVersion { get; set; }
    public string? MaxAppVersion { get; set; }
    public string? OfficialName { get; set; }
    public bool AllowPartialPay { get; set; }
    public int? ImageId { get; set; }

    [ForeignKey("ImageId")]
    public Content? Image { get; set; }

    public int? TopImageId { get; set; }

    [ForeignKey("TopImageId")]
    public Content? TopImage { get; set; }


    public int? TopImageDisabledId { get; set; }
    [ForeignKey("TopImageDisabledId")]
    public Content? TopImageDisabled { get; set; }
    public int? IconForServiceInGroupId { get; set; }

    [ForeignKey("IconForServiceInGroupId")]
    public Content? IconForServiceInGroup { get; set; }

    public int? IconForServiceInGroupDisabledId { get; set; }
    [ForeignKey("IconForServiceInGroupDisabledId")]
    public Content? IconForServiceInGroupDisabled { get; set; }
    /// <summary>
    /// InverseProperty pairs this with ServiceRate.Service, whose key Id is also its foreign key,
    /// so service 42 has its rate in ServiceRates row 42.
    /// </summary>
    [InverseProperty("Service")]
    public ServiceRate Rate { get; set; } = null!;

    /// <summary>
    /// Persisted commission rules; CommissionsOverride below is a separate in-memory list that is
    /// never stored.
    /// </summary>
    public List<Commission>? Commissions { get; set; }

    /// <summary>
    /// Stays empty when ServiceCategoryId is null.
    /// </summary>
    [ForeignKey("ServiceCategoryId")]
    public ServiceCategory? ServiceCategory { get; set; }

    /// <summary>
    /// Both link lists start as null rather than empty, so callers must test for null before
    /// iterating.
    /// </summary>
    public List<ServicesXButtons>? ServicesXButtons { get; set; } = null;
    public List<ServicesXServiceGroups>? ServicesXServiceGroups { get; set; } = null;

    /// <summary>
    /// Not stored, because NotMapped excludes it, so any rules placed here exist only in memory
    /// beside the persisted Commissions.
    /// </summary>
    [NotMapped]
    public List<Commission>? CommissionsOverride { get; set; }

    /// <summary>
    /// Флаг означает, что сервис является дефолтным фоллбэком и при кэшировании его нельзя перезатируть
    /// </summary>
    [NotMapped]
    public bool IsDefaultFallback { get; set; } = false;

    /// <summary>
    /// How much of a service a query loads; Full loads every column.
    /// </summary>
    public enum FetchStrategies
    {
        Full
    }
}
