/*
 * Runs a GitHub CLI command from an argument list, returning its result asynchronously with
 * optional cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Web.Services;

public interface IGitHubCliCommandRunner
{
    Task<GitHubCliCommandResult> RunAsync(
        IReadOnlyList<string> arguments,
        CancellationToken cancellationToken = default);
}
