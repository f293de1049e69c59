/*
 * Picks one hero id from an agent pool and supports only the "random" strategy, compared
 * case-insensitively. The instance method uses Random.Shared, while the static overload accepts
 * any Random, such as a seeded one. A null or empty pool throws InvalidOperationException, and any
 * other strategy throws NotSupportedException.
 */
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed class AgentPoolSelector : IAgentPoolSelector, ITransientDependency
{
    public string SelectHeroId(AgentPool pool)
    {
        return SelectHeroId(pool, Random.Shared);
    }

    public static string SelectHeroId(AgentPool pool, Random random)
    {
        ArgumentNullException.ThrowIfNull(random);

        if (pool is null || pool.Agents.Count == 0)
        {
            throw new InvalidOperationException("The agent pool is empty.");
        }

        if (!string.Equals(pool.Strategy, "random", StringComparison.OrdinalIgnoreCase))
        {
            throw new NotSupportedException(
                $"Unsupported agent pool strategy '{pool.Strategy}'.");
        }

        if (pool.Agents.Count == 1)
        {
            return pool.Agents[0].HeroId;
        }

        // Next(n) returns 0 to n-1, so a pool of 3 agents yields index 0, 1 or 2.
        return pool.Agents[random.Next(pool.Agents.Count)].HeroId;
    }
}
