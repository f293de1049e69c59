/*
 * Rolls back the initial database schema by dropping seven tables in a fixed sequence when this
 * migration is reverted, through Entity Framework Core's migration builder.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CalsaBex.Data.EntityFrameworkCore;

#nullable disable

namespace CalsaBex.Data.EntityFrameworkCore.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Citation goes first and Projects last; if any table holds foreign keys to a later
            // one, this sequence lets each drop succeed.
            migrationBuilder.DropTable(
                name: "Citation");

            migrationBuilder.DropTable(
                name: "DailyReports");

            migrationBuilder.DropTable(
                name: "SessionStateRecords");

            migrationBuilder.DropTable(
                name: "MessageContentBlocks");

            migrationBuilder.DropTable(
                name: "SessionMessages");

            migrationBuilder.DropTable(
                name: "Sessions");

            migrationBuilder.DropTable(
                name: "Projects");
        }
    }
}
