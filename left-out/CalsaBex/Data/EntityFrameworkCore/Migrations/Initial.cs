/*
 * Undoes the initial database migration by dropping seven tables from the public schema, one call
 * each; it defines only the Down step, and no tables are created here.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace CalsaBex.Data.EntityFrameworkCore.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped one at a time in the order written, so any table that another
            // still references through a foreign key must come after the tables that reference it.
            migrationBuilder.DropTable(
                name: "Citation",
                schema: "public");

            migrationBuilder.DropTable(
                name: "DailyReports",
                schema: "public");

            migrationBuilder.DropTable(
                name: "Projects",
                schema: "public");

            migrationBuilder.DropTable(
                name: "SessionStateRecords",
                schema: "public");

            migrationBuilder.DropTable(
                name: "MessageContentBlocks",
                schema: "public");

            migrationBuilder.DropTable(
                name: "SessionMessages",
                schema: "public");

            // Sessions is dropped last.
            migrationBuilder.DropTable(
                name: "Sessions",
                schema: "public");
        }
    }
}
