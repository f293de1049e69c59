// Stand-in for the data seeding members of the Volo.Abp.Data package, which the registry does not
// serve: the seeder runs every registered seed contributor in one service scope.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Volo.Abp.Data
{
    public class DataSeedContext(Guid? tenantId = null)
    {
        public Guid? TenantId { get; } = tenantId;
    }

    public interface IDataSeedContributor
    {
        Task SeedAsync(DataSeedContext context);
    }

    public interface IDataSeeder
    {
        Task SeedAsync(DataSeedContext context);
    }

    public class AbpDataSeedOptions
    {
        public List<Type> Contributors { get; } = [];
    }

    public class DataSeeder(IOptions<AbpDataSeedOptions> options, IServiceScopeFactory serviceScopeFactory) : IDataSeeder
    {
        public async Task SeedAsync(DataSeedContext context)
        {
            using var scope = serviceScopeFactory.CreateScope();
            foreach (var contributorType in options.Value.Contributors)
            {
                var contributor = (IDataSeedContributor)scope.ServiceProvider.GetRequiredService(contributorType);
                await contributor.SeedAsync(context);
            }
        }
    }

    public static class DataSeederExtensions
    {
        public static Task SeedAsync(this IDataSeeder seeder, Guid? tenantId = null)
        {
            return seeder.SeedAsync(new DataSeedContext(tenantId));
        }
    }
}
