namespace CalsaBex.Data.EntityFrameworkCore;

/// <summary>
/// Brings the relational database schema of CalsaBexDbContext up to date.
/// </summary>
public interface IEntityFrameworkCoreCalsaBexDbContextSchemaMigrator
{
    Task MigrateAsync();
}
