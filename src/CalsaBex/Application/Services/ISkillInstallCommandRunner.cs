/*
 * Executes a skill install command request asynchronously. It returns the result type shared with
 * the managed skills runner.
 */
#pragma warning disable CS8618
#nullable disable
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services
{
    public interface ISkillInstallCommandRunner
    {
        Task<SkillInstallCommandExecutionResult> ExecuteAsync(
            SkillInstallCommandExecutionRequest request,
            CancellationToken cancellationToken = default);
    }
}
