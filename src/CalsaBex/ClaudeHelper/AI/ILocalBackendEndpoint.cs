using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Exposes the current localhost API base URL for local-only backend integrations.
/// </summary>
public interface ILocalBackendEndpoint
{
    /// <summary>
    /// Gets the TallaTia local WebService base URL.
    /// </summary>
    string BaseUrl { get; }
}
