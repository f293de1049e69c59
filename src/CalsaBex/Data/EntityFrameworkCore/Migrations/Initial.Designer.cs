using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CalsaBex.Data.EntityFrameworkCore;

#nullable disable

namespace CalsaBex.Data.EntityFrameworkCore.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CalsaBexDbContext))]
    [Migration("20260110134259_Initial")]
    public partial class Initial : Migration
    {
    }
}
