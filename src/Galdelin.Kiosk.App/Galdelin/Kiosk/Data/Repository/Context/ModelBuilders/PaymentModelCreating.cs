/*
 * Configures Payment columns and also supplies migration helpers that add and drop two SQLite
 * triggers on Payments. The model part adds unique indexes and defaults for the open date and the
 * payment source. The trigger part moves two jobs into the database: it clears Bills rows when a
 * payment row is deleted, and it counts a payment against its service at the moment the payment is
 * closed. CreatePaymentTriggers belongs in a migration's Up step, and DropPaymentTriggers belongs
 * in the matching Down step.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class PaymentModelCreating
{
    public static ModelBuilder OnPaymentModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<Payment>()
            .HasIndex(x => x.Id)
            .IsUnique();

        modelBuilder
            .Entity<Payment>()
            .Property(x => x.OpenDate)
            .HasDefaultValueSql("CURRENT_TIMESTAMP");

        // EF treats the CLR default of PaymentSource as "not set" and leaves it out of the insert,
        // so a payment saved with that value gets Local from the database.
        modelBuilder
            .Entity<Payment>()
            .Property(x => x.PaymentSource)
            .HasDefaultValue(PaymentSource.Local);

        return modelBuilder;
    }

    /// <summary>
    /// This is separate from the Payment setup above, so the unique ExternalId index is applied
    /// only where this method is called.
    /// </summary>
    public static ModelBuilder OnPaymentExternalIdModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<Payment>()
            .HasIndex(x => x.ExternalId)
            .IsUnique();

        return modelBuilder;
    }

    /// <summary>
    /// The delete trigger removes every Bills row whose pay_id matches the deleted payment, so the
    /// delete reaches Bills even without a foreign-key cascade.
    /// </summary>
    public static MigrationBuilder CreatePaymentTriggers(this MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql(
            @"
                CREATE TRIGGER PAYMENTS_CASCADE_DELETE
                         AFTER DELETE
                            ON Payments
                      FOR EACH ROW
                BEGIN
                    DELETE FROM Bills
                          WHERE pay_id = old.Id;
                END;
            ");

        // This fires only when CloseDate changes from NULL to a value, so closing a payment counts
        // once and later edits to CloseDate do not. INSERT OR IGNORE creates a zero row for the
        // service if it has none, then PaymentsCount is increased by one where Id equals
        // NEW.ServiceId.
        migrationBuilder.Sql(
            @"
                CREATE TRIGGER INCREASE_RATE
                         AFTER UPDATE OF CloseDate
                            ON Payments
                          WHEN (OLD.CloseDate IS NULL) AND
                               (NEW.CloseDate IS NOT NULL) 
                BEGIN
                    INSERT OR IGNORE INTO ServiceRates (
                                                            Id,
                                                            PaymentsCount
                                                        )
                                                        VALUES (
                                                            NEW.ServiceId,
                                                            0
                                                        );
                    UPDATE ServiceRates
                       SET PaymentsCount = PaymentsCount + 1
                     WHERE Id = NEW.ServiceId;
                END;
            ");

        return migrationBuilder;
    }

    /// <summary>
    /// Both DROP statements have no IF EXISTS, so this fails if either trigger is missing, which
    /// means it should run only after CreatePaymentTriggers.
    /// </summary>
    public static MigrationBuilder DropPaymentTriggers(this MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql("DROP TRIGGER PAYMENTS_CASCADE_DELETE;");
        migrationBuilder.Sql("DROP TRIGGER INCREASE_RATE;");
        return migrationBuilder;
    }
}
