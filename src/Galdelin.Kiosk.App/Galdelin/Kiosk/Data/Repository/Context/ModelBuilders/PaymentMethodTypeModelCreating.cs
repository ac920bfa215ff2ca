/*
 * Gives PaymentMethodType a composite key of PayMethodId and PayMethodTypeId, so each pairing can
 * exist only once and must always have both parts.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class PaymentMethodTypeModelCreating
{
    public static ModelBuilder OnPaymentMethodTypeModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<PaymentMethodType>()
            .HasKey(e => new { e.PayMethodId, e.PayMethodTypeId });

        return modelBuilder;
    }
}
