using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Galdelin.Kiosk.Data.Repository.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(KioskDbContext))]
    [Migration("20251226132036_Init")]
    public partial class Init : Migration
    {
    }
}
