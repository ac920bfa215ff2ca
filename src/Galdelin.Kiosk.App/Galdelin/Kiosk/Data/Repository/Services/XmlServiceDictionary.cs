/*
 * Answers service lookups from a cached table of per-service parameters (Data, inherited from
 * XmlDictionary), and loads full service records through ServicesRepository only for the ids that
 * pass the parameter filters. The phone and card lookups filter by entry page and by codes or
 * BINs, then by amount range and InsureServiceValid, and return the first record left; the card
 * lookups fall back to services whose BIN list is empty. LoadAsync and Reload first refresh the
 * base table, then LoadServicesWithoutCommissions rebuilds the commission maps from its keys, so
 * the maps follow the table. A ServicesUpdated notification triggers a full reload, and a
 * semaphore keeps reloads from overlapping.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common.Notifications;

namespace Galdelin.Kiosk.Data.Repository.Services;

internal class XmlServiceDictionary : XmlDictionary, IServiceDictionary, IServiceParametersProvider, ILoader, INotificationHandler<ServicesUpdated>
{
    /// <summary>
    /// Compared for exact equality with a service's EntryPage parameter, so the case and slashes
    /// must match the stored value.
    /// </summary>
    private const string MobilePage = "Mobile/Mobile_PhoneEnter";
    private const string CreditCardPage = "CreditCard/CardNumberEnter";
    /// <summary>
    /// Initial and maximum count of one, so only one Reload runs at a time and a base reload is
    /// never interleaved with another reload's rebuild of the commission maps.
    /// </summary>
    private readonly SemaphoreSlim _reloadSemaphore = new SemaphoreSlim(1, 1);

    public XmlServiceDictionary(
        ILogger<XmlServiceDictionary> logger,
        IServiceProvider serviceProvider
    ) : base(logger, serviceProvider)
    {
    }

    /// <summary>
    /// Keyed by service id and replaced as a whole by LoadServicesWithoutCommissions; it stays null
    /// until the first load runs.
    /// </summary>
    public IDictionary<int, bool> ServicesWithoutCommissions { get; set; }
    /// <summary>
    /// Keyed by button id and holds only true values, since buttons are added here only when a free
    /// service sits under them.
    /// </summary>
    public IDictionary<int, bool> ServiceButtonWithoutCommissions { get; set; }
    public IDictionary<int, IEnumerable<Commission>> ServicesCommissions { get; set; }

    public async Task<Service> FindMobileAdditionalServiceAsync(string phoneNumber, bool isExactCode = false, decimal? needAddAmount = null, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(phoneNumber))
        {
            return null;
        }

        // Unless isExactCode is set, only three characters starting at index 5 are compared, so
        // the number needs at least eight characters; for "380671234567" the slice is "123".
        var compareValue = isExactCode ? phoneNumber : phoneNumber.Substring(5, 3);

        // A service matches only if it has a numeric sort order, the mobile entry page, and a
        // complex item with a "Codes" child whose text contains the compared value as a substring.
        var idKeys = Data.Where(o =>
            o.Value.Any(v => !v.IsComplex && v.Name == "AdditionalServiceSortOrder" && v.NumberValue.HasValue) &&
            o.Value.Any(v => !v.IsComplex && v.Name == "EntryPage" && v.StringValue == MobilePage) &&
            o.Value.Any(v => v.IsComplex && v.ChildItems.Any(p => p.Name == "Codes" && p.StringValue != null && p.StringValue.Contains(compareValue))))
            .Select(o => o.Key)
            .ToArray();

        // Records are fetched concurrently, but Task.WhenAll keeps them in the order of idKeys, so
        // FirstOrDefault picks by Data's enumeration order.
        var services = await Task.WhenAll(idKeys.Select(id => ServicesRepository.GetByIdAsync(id, token)));
        
        return services
            .Where(s => s != null && (!needAddAmount.HasValue || (s.PayMax.GetValueOrDefault() >= needAddAmount.Value && s.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
            .FirstOrDefault(InsureServiceValid);
    }
    
    public async Task<Service> FindCreditCardAdditionalServiceAsync(string bin, decimal? needAddAmount = null, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(bin))
        {
            return null;
        }

        // First pass: cash-to-card services on the card page that must not ask for a phone number,
        // and whose CardBINs text contains the given BIN anywhere in it.
        var idKeys = Data.Where(o =>
                        o.Value.Any(v => !v.IsComplex && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)) &&
                        o.Value.Any(v => !v.IsComplex && v.Name == "EntryPage" && v.StringValue == CreditCardPage) &&
                        o.Value.Any(v => !v.IsComplex && v.Name == "NeedEnterPhoneNumber" && bool.TryParse(v.StringValue, out bool value) && !value) &&
                        o.Value.Any(v => !v.IsComplex && v.Name == "CardBINs" && !string.IsNullOrEmpty(v.StringValue) && v.StringValue.Contains(bin)))
                    .Select(o => o.Key)
                    .ToArray();

        var services = await Task.WhenAll(idKeys.Select(id => ServicesRepository.GetByIdAsync(id, token)));
        var result = services
                    .Where(s => s != null && (!needAddAmount.HasValue || (s.PayMax.GetValueOrDefault() >= needAddAmount.Value && s.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                    .FirstOrDefault(InsureServiceValid);
        
        if (result != null)
        {
            return result;
        }

        // Fallback pass: the same filters, but the service must have a CardBINs entry that is
        // empty, so it serves as a catch-all when no BIN-specific service fits the amount and
        // validity checks.
        idKeys = Data.Where(o =>
                            o.Value.Any(v => !v.IsComplex && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)) &&
                            o.Value.Any(v => !v.IsComplex && v.Name == "EntryPage" && v.StringValue == CreditCardPage) &&
                            o.Value.Any(v => !v.IsComplex && v.Name == "NeedEnterPhoneNumber" && bool.TryParse(v.StringValue, out bool value) && !value) &&
                            o.Value.Any(v => !v.IsComplex && v.Name == "CardBINs" && string.IsNullOrEmpty(v.StringValue)))
                        .Select(o => o.Key)
                        .ToArray();

        services = await Task.WhenAll(idKeys.Select(id => ServicesRepository.GetByIdAsync(id, token)));
        return services
                .Where(s => s != null && (!needAddAmount.HasValue || (s.PayMax.GetValueOrDefault() >= needAddAmount.Value && s.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                .FirstOrDefault(InsureServiceValid);
    }

    public async Task<Service> FindCreditCardAdditionalServiceByCardNumberAsync(string cardNumber, decimal? needAddAmount = null, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(cardNumber))
        {
            return null;
        }

        var idKeys = Data.Where(o =>
                        o.Value.Any(v => !v.IsComplex && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)) &&
                        o.Value.Any(v => !v.IsComplex && v.Name == "EntryPage" && v.StringValue == CreditCardPage) &&
                        o.Value.Any(v => !v.IsComplex && v.Name == "NeedEnterPhoneNumber" && bool.TryParse(v.StringValue, out bool value) && !value) &&
                        o.Value.Any(v => !v.IsComplex && v.Name == "CardBINs" && !string.IsNullOrEmpty(v.StringValue) && CheckIfPanContainsBin(v.StringValue, cardNumber)))
                    .Select(o => o.Key)
                    .ToArray();

        var services = await Task.WhenAll(idKeys.Select(id => ServicesRepository.GetByIdAsync(id, token)));
        var result = services
                    .Where(s => s != null && (!needAddAmount.HasValue || (s.PayMax.GetValueOrDefault() >= needAddAmount.Value && s.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                    .FirstOrDefault(InsureServiceValid);

        if (result != null)
        {
            return result;
        }

        idKeys = Data.Where(o =>
                            o.Value.Any(v => !v.IsComplex && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)) &&
                            o.Value.Any(v => !v.IsComplex && v.Name == "EntryPage" && v.StringValue == CreditCardPage) &&
                            o.Value.Any(v => !v.IsComplex && v.Name == "NeedEnterPhoneNumber" && bool.TryParse(v.StringValue, out bool value) && !value) &&
                            o.Value.Any(v => !v.IsComplex && v.Name == "CardBINs" && string.IsNullOrEmpty(v.StringValue)))
                        .Select(o => o.Key)
                        .ToArray();

        services = await Task.WhenAll(idKeys.Select(id => ServicesRepository.GetByIdAsync(id, token)));
        return services
                .Where(s => s != null && (!needAddAmount.HasValue || (s.PayMax.GetValueOrDefault() >= needAddAmount.Value && s.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                .FirstOrDefault(InsureServiceValid);
    }

    public async Task<IEnumerable<Service>> GetServicesByPageAsync(string page, CancellationToken token = default)
    {
        // Services without a sort order are sorted last by mapping their order to int.MaxValue.
        var idKeys = Data.Where(o =>
                        o.Value.Any(v => !v.IsComplex && v.Name == "EntryPage" && !string.IsNullOrEmpty(v.StringValue) && v.StringValue == page))
                    .OrderBy(o => o.Value.FirstOrDefault(v => !v.IsComplex && v.Name == "AdditionalServiceSortOrder")?.NumberValue ?? int.MaxValue)
                    .Select(o => o.Key)
                    .ToArray();

        var services = await Task.WhenAll(idKeys.Select(id => ServicesRepository.GetByIdAsync(id, token)));
        // No explicit null check is needed here because InsureServiceValid's property pattern is
        // false for null.
        return services.Where(InsureServiceValid);
    }

    public async Task<IEnumerable<Service>> AdditionalServicesAsync(CancellationToken token = default)
    {
        // Lists every service that has a numeric sort order and any entry page other than the
        // mobile page, sorted ascending by the first sort-order entry.
        var idKeys = Data.Where(o =>
                        o.Value.Any(v => !v.IsComplex && v.Name == "AdditionalServiceSortOrder" && v.NumberValue.HasValue) &&
                        o.Value.Any(v => !v.IsComplex && v.Name == "EntryPage" && !string.IsNullOrEmpty(v.StringValue) && v.StringValue != MobilePage))
                    .OrderBy(o => o.Value.First(v => !v.IsComplex && v.Name == "AdditionalServiceSortOrder").NumberValue)
                    .Select(o => o.Key)
                    .ToArray();

        var services = await Task.WhenAll(idKeys.Select(id => ServicesRepository.GetByIdAsync(id, token)));
        return services.Where(s => s != null && InsureServiceValid(s));
    }

    /// <summary>
    /// Applies the cash-to-card filters without looking at CardBINs or an amount, and returns the
    /// first activated service whose PayMin and PayMax differ.
    /// </summary>
    public async Task<Service> GetDefaultCashToCardAdditionalServiceAsync(CancellationToken token = default)
    {
        var idKeys = Data.Where(o =>
                            o.Value.Any(v => !v.IsComplex && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)) &&
                            o.Value.Any(v => !v.IsComplex && v.Name == "EntryPage" && v.StringValue == CreditCardPage) &&
                            o.Value.Any(v => !v.IsComplex && v.Name == "NeedEnterPhoneNumber" && bool.TryParse(v.StringValue, out bool value) && !value))
                        .Select(o => o.Key)
                        .ToArray();

        var services = await Task.WhenAll(idKeys.Select(id => ServicesRepository.GetByIdAsync(id, token)));

        return services.Where(s => s != null).FirstOrDefault(InsureServiceValid);
    }

    public async Task LoadAsync(CancellationToken token = default)
    {
        Logger.LogInformation("Завантаження XmlServiceDictionary...");

        // The base table must load first, because the commission maps are built from Data's keys
        // and parameters.
        await base.LoadAsync(token);

        Logger.LogInformation("Завантаження ServicesWithoutCommissions...");

        await LoadServicesWithoutCommissions();

        Logger.LogInformation("Завантаження XmlServiceDictionary завершено.");
    }

    public Task UnloadAsync(CancellationToken token = default)
    {
        Unload();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Exceptions are logged and not rethrown, so a failed reload does not fail the code that
    /// published the notification; the previous maps stay in place.
    /// </summary>
    public async Task Handle(ServicesUpdated notification, CancellationToken cancellationToken)
    {
        try
        {
            Logger.LogInformation("Оновлення сервісів — перезавантаження XmlServiceDictionary");

            await Reload(true, cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Помилка перезавантаження XmlServiceDictionary після оновлення сервісів");
        }
    }

    /// <inheritdoc />
    public Task ReloadAsync(CancellationToken token = default)
    {
        // Always a full update, so the commission maps are rebuilt along with the base table.
        return Reload(true, token);
    }

    /// <summary>
    /// With needFullUpdate false only the base table is refreshed, and the commission maps keep the
    /// values from their last build.
    /// </summary>
    public async Task Reload(bool needFullUpdate = true, CancellationToken token = default)
    {
        // The semaphore is acquired before the try, so a cancelled wait throws without reaching
        // the finally and releasing a slot it never took.
        await _reloadSemaphore.WaitAsync(token);

        try
        {
            await base.ReloadAsync(token);

            if (needFullUpdate)
            {
                await LoadServicesWithoutCommissions(token);
            }
        }
        finally
        {
            _reloadSemaphore.Release();
        }
    }

    public void Unload()
    {
        base.Unload();

        // Clears the dictionaries in place, so callers holding these references also see them
        // empty.
        ServicesWithoutCommissions?.Clear();
        ServiceButtonWithoutCommissions?.Clear();
        ServicesCommissions?.Clear();
    }

    public bool CheckIfTheServiceIsFree(int srviceId)
    {
        // False when the map is not built yet, when the id is absent, or when the service has
        // commissions.
        return ServicesWithoutCommissions?.TryGetValue(srviceId, out bool value) == true && value;
    }

    public bool CheckIfTheServiceButtonIsFree(int buttonId)
    {
        return ServiceButtonWithoutCommissions?.TryGetValue(buttonId, out bool value) == true && value;
    }

    #region Support Functions

    private bool InsureServiceValid(Service serInfo)
    {
        // A service is offered only if it is activated and does not have a single fixed amount:
        // PayMin 10 and PayMax 10 is rejected, PayMin null is accepted, and PayMin 10 with PayMax
        // 500 is accepted.
        return serInfo is { Activated: true } && (serInfo.PayMin != serInfo.PayMax || serInfo.PayMin == null);
    }

    private async Task LoadServicesWithoutCommissions(CancellationToken token = default)
    {
        // New dictionaries are filled and assigned to the properties only at the end, so readers
        // never see a partly built map.
        var servicesWithoutCommissions = new Dictionary<int, bool>();
        var serviceButtonWithoutCommissions = new Dictionary<int, bool>();
        var servicesCommissions = new Dictionary<int, IEnumerable<Commission>>();

        // Отримуємо всі реальні сервіси (з Data != null)
        if (Data != null && Data.Any())
        {
            // Збір сервісів без комісій
            var services = await ServicesRepository.GetShortByIdsAsync(Data.Keys, token);

            foreach (var serInfo in services)
            {
                if (serInfo == null)
                {
                    continue;
                }

                // Services whose DisableFreeCommissionLabel parameter is true, read with a default
                // of false, are left out of both maps, so they never count as free.
                if (!(bool)GetValue(serInfo.Id, string.Empty, "DisableFreeCommissionLabel", false, typeof(bool)))
                {
                    var commissions = serInfo.Commissions;

                    // A service is free when no commission has a nonzero Rate or Sum; All is true
                    // on an empty list, so a service with no commissions counts as free.
                    var isWithoutCommissions =
                        commissions.All(c =>
                            (!c.Rate.HasValue || c.Rate.Value == 0M) &&
                            (!c.Sum.HasValue || c.Sum.Value == 0M));
                    
                    servicesCommissions[serInfo.Id] = commissions;
                    servicesWithoutCommissions[serInfo.Id] = isWithoutCommissions;
                }
            }

            // Обробка Buttons і Sub-Buttons без комісій
            var freeButtonIds = services
                .Where(s => s.ParentButtonId != null && servicesWithoutCommissions.TryGetValue(s.Id, out bool value) && value)
                .Select(s => s.ParentButtonId.Value)
                .Distinct()
                .ToList();

            if (freeButtonIds.Any())
            {
                var buttonParentsLookup = await ServicesRepository.GetButtonIdsLevelsUpBatchAsync(freeButtonIds, token);

                foreach (var kvp in buttonParentsLookup)
                {
                    foreach (var parentId in kvp.Value)
                    {
                        // TryAdd ignores ids already added, because the lists returned for
                        // different buttons can share ids.
                        serviceButtonWithoutCommissions.TryAdd(parentId, true);
                    }
                }
            }
        }

        ServicesWithoutCommissions = servicesWithoutCommissions;
        ServicesCommissions = servicesCommissions;
        ServiceButtonWithoutCommissions = serviceButtonWithoutCommissions;
    }

    private bool CheckIfPanContainsBin(string bins, string pan)
    {
        if (string.IsNullOrEmpty(bins))
        {
            return false;
        }

        var values = bins.Split(',');

        if (values == null)
        {
            return false;
        }

        // Entries are trimmed before empty ones are skipped, and the card matches when it starts
        // with any remaining entry.
        return values.Select(x => x?.Trim())?.Where(x => !string.IsNullOrEmpty(x))?.Any(x => pan.StartsWith(x)) == true;
    }

    #endregion Support Functions
}
