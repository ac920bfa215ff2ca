/*
 * Makes no change to the model and returns the builder it was given, so it can stay in the chain.
 */
using Microsoft.EntityFrameworkCore;

using Galdelin.Kiosk.Data.Model.Kiosks;


namespace Galdelin.Kiosk.Data.Repository.Context.ModelBuilders;

public static class TerminalEvaluationsConfigModelCreating
{
    public static ModelBuilder OnTerminalEvaluationsConfigModelCreating(this ModelBuilder modelBuilder)
    {
        return modelBuilder;
    }
}
