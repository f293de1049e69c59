/*
 * Synchronously chooses one hero id from an agent pool and returns it as a string.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    public interface IAgentPoolSelector
    {
        string SelectHeroId(AgentPool pool);
    }

}
