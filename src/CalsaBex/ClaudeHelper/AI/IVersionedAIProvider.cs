using CalsaBex.ClaudeHelper.AI;
using System.Threading.Tasks;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Optional capability for providers that can report the CLI version shown to users.
/// </summary>
public interface IVersionedAIProvider
{
    /// <summary>
    /// The version is nullable, so callers must handle a missing value.
    /// </summary>
    Task<string?> GetVersionAsync(CancellationToken cancellationToken = default);
}
