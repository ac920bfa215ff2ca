/*
 * Reverting the Init migration runs Down, which queues one drop operation per table on the
 * MigrationBuilder. The tables are removed in the order the calls appear, so this order is the
 * only thing a change here must preserve. Every row stored in these tables is lost with them, and
 * nothing is copied or kept.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Galdelin.Kiosk.Data.Repository.Migrations
{
    /// <inheritdoc />
    public partial class Init : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops up to Users follow alphabetical order, and all of them must run before the
            // tables from PartialEncashments onward, which are kept until the end.
            migrationBuilder.DropTable(
                name: "Addresses");

            migrationBuilder.DropTable(
                name: "BillAcceptInfos");

            migrationBuilder.DropTable(
                name: "Bills");

            migrationBuilder.DropTable(
                name: "BillsReturnHistory");

            migrationBuilder.DropTable(
                name: "BlacklistDetailsDictionary");

            migrationBuilder.DropTable(
                name: "Certificates");

            migrationBuilder.DropTable(
                name: "Commissions");

            migrationBuilder.DropTable(
                name: "DetailsDictionary");

            migrationBuilder.DropTable(
                name: "EventLogs");

            migrationBuilder.DropTable(
                name: "KioskConfigSettings");

            migrationBuilder.DropTable(
                name: "KioskDevices");

            migrationBuilder.DropTable(
                name: "KioskLocks");

            migrationBuilder.DropTable(
                name: "KioskProperties");

            migrationBuilder.DropTable(
                name: "KioskTraffics");

            migrationBuilder.DropTable(
                name: "PaymentMethodTypes");

            migrationBuilder.DropTable(
                name: "PaymentNotifications");

            migrationBuilder.DropTable(
                name: "PaymentParams");

            migrationBuilder.DropTable(
                name: "PayoutBillsMoveHistory");

            migrationBuilder.DropTable(
                name: "Playlist");

            migrationBuilder.DropTable(
                name: "Ratings");

            migrationBuilder.DropTable(
                name: "ServiceParams");

            migrationBuilder.DropTable(
                name: "ServiceRates");

            migrationBuilder.DropTable(
                name: "ServicesStatistic");

            migrationBuilder.DropTable(
                name: "ServicesXButtons");

            migrationBuilder.DropTable(
                name: "StatisticTypes");

            migrationBuilder.DropTable(
                name: "TerminalEvaluationCount");

            migrationBuilder.DropTable(
                name: "TerminalEvaluationsConfig");

            migrationBuilder.DropTable(
                name: "Translations");

            migrationBuilder.DropTable(
                name: "Users");

            // From here the list is no longer alphabetical: PartialEncashments, Payouts and
            // Payments go before Languages, Services, Cassettes and the rest, so each table is
            // dropped before any table it depends on. Moving a drop ahead of a table that still
            // references it can make the drop fail while SQLite enforces foreign keys.
            migrationBuilder.DropTable(
                name: "PartialEncashments");

            migrationBuilder.DropTable(
                name: "Payouts");

            migrationBuilder.DropTable(
                name: "Payments");

            migrationBuilder.DropTable(
                name: "Languages");

            migrationBuilder.DropTable(
                name: "Services");

            migrationBuilder.DropTable(
                name: "Cassettes");

            migrationBuilder.DropTable(
                name: "Buttons");

            migrationBuilder.DropTable(
                name: "Currencies");

            migrationBuilder.DropTable(
                name: "Providers");

            migrationBuilder.DropTable(
                name: "ServiceCategories");

            migrationBuilder.DropTable(
                name: "ServiceGroups");

            // Contents is dropped last, after every other table. A table added later that
            // references Contents needs its drop placed above this call.
            migrationBuilder.DropTable(
                name: "Contents");
        }
    }
}
