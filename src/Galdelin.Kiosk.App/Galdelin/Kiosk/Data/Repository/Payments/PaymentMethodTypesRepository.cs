/*
 * Stores the full list of payment method types and the point-of-sale payment method setting, with
 * a synchronous and an asynchronous form of each operation. Counts and lists are read without
 * tracking, from a fresh context on each call. An update replaces the whole table rather than
 * merging by id. The point-of-sale id is not kept in that table; it is passed as a string to the
 * kiosk properties store under its own key.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Payments;

public class PaymentMethodTypesRepository : BaseRepository, global::Interfaces.DB.IDBPaymentMethodManager
{
    /// <summary>
    /// Kiosk properties store that holds the point-of-sale payment method id.
    /// </summary>
    protected readonly IDBKioskProperties KioskPropertiesRepository;

    public PaymentMethodTypesRepository(IKioskDbContextFactory kioskDbContextFactory, IDBKioskProperties kioskPropertiesRepository) : base(kioskDbContextFactory)
    {
        KioskPropertiesRepository = kioskPropertiesRepository;
    }

    public int PaymentMethodsCount()
    {
        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
        return context.PaymentMethodTypes.AsNoTracking().Count();
    }

    public async Task<int> PaymentMethodsCountAsync(CancellationToken token = default)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
        return await context.PaymentMethodTypes.AsNoTracking().CountAsync(token);
    }

    public IList<PaymentMethodType> GeveldeNixMethodTypes()
    {
        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
        return context.PaymentMethodTypes.AsNoTracking().ToList();
    }

    public async Task<List<PaymentMethodType>> GeveldeNixMethodTypesAsync(CancellationToken token = default)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
        return await context.PaymentMethodTypes.AsNoTracking().ToListAsync(token);
    }

    public int UpdatePaymentMethodTypes(IList<PaymentMethodType> paymentMethodTypes)
    {
        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();

        // ExecuteDelete clears every row at once, before the new list is added, so types missing
        // from the list disappear; an empty list leaves the table empty.
        using var transaction = context.Database.BeginTransaction();
        context.PaymentMethodTypes.ExecuteDelete();
        context.PaymentMethodTypes.AddRange(paymentMethodTypes);
        // Returns the number of entries SaveChanges wrote, which counts the inserts but not the
        // bulk-deleted rows.
        var count = context.SaveChanges();
        transaction.Commit();
        return count;
    }

    public async Task<int> UpdatePaymentMethodTypesAsync(IList<PaymentMethodType> paymentMethodTypes, CancellationToken token = default)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);

        // Same order as the synchronous form: delete every row, then insert and save.
        await using var transaction = await context.Database.BeginTransactionAsync(token);
        await context.PaymentMethodTypes.ExecuteDeleteAsync(token);
        context.PaymentMethodTypes.AddRange(paymentMethodTypes);
        var count = await context.SaveChangesAsync(token);
        await transaction.CommitAsync(token);
        return count;
    }

    public void UpdatePosPaymentMethodId(int posPaymentMethodId)
    {
        KioskPropertiesRepository.UpdateKioskProperty(KioskPropertyKeys.POSPaymentMethodId, posPaymentMethodId.ToString(), false);
    }

    public async Task UpdatePosPaymentMethodIdAsync(int posPaymentMethodId, CancellationToken token = default)
    {
        await KioskPropertiesRepository.UpdateKioskPropertyAsync(KioskPropertyKeys.POSPaymentMethodId, posPaymentMethodId.ToString(), false, token);
    }
}
