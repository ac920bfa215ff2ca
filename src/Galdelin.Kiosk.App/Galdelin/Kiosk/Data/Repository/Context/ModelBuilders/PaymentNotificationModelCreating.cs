/*
 * Gives PaymentNotification ContentType a database default of 1. A notification saved with the CLR
 * default 0 is sent without the column and is stored as 1.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class PaymentNotificationModelCreating
{
    public static ModelBuilder OnPaymentNotificationModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<PaymentNotification>()
            .Property(x => x.ContentType)
            .HasDefaultValue(1);

        return modelBuilder;
    }
}
