using Galdelin.Kiosk.Data.Model.Statistic;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class ServiceStatisticModelCreating
{
    public static ModelBuilder OnServiceStatisticModelCreating(this ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<ServiceStatistic>()
            .Property(x => x.NumberOfTransitions)
            .HasDefaultValue(0);

        return modelBuilder;
    }
}
