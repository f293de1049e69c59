/*
 * Carries an avatar id, its last update time, and preview URLs keyed by size strings compared
 * case-sensitively.
 */
namespace CalsaBex.Application.Contracts.Dto;

public class AgentCliIconDto
{
    public string AvatarId { get; set; } = string.Empty;

    public DateTimeOffset UpdatedAtUtc { get; set; }

    public Dictionary<string, string> PreviewUrlsBySize { get; set; } =
        new(StringComparer.Ordinal);
}
