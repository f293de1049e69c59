/*
 * Adapts local commands for global skills. It can list the global skill inventory or uninstall one
 * global skill by name, each asynchronously.
 */
#pragma warning disable CS8618
#nullable disable
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services
{
    public interface ILocalSkillCommandAdapter
    {
        Task<IReadOnlyList<LocalSkillInventoryEntry>> ListGlobalSkillsAsync(
            CancellationToken cancellationToken = default);

        Task<LocalSkillUninstallCommandResult> UninstallGlobalSkillAsync(
            string skillName,
            CancellationToken cancellationToken = default);
    }
}
