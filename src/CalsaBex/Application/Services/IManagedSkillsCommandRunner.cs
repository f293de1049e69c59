/*
 * Executes a managed skills command request asynchronously. It returns the same result type as the
 * skill install command runner.
 */
#pragma warning disable CS8618
#nullable disable
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services
{
    public interface IManagedSkillsCommandRunner
    {
        Task<SkillInstallCommandExecutionResult> ExecuteAsync(
            ManagedSkillsCommandExecutionRequest request,
            CancellationToken cancellationToken = default);
    }
}
