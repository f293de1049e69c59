using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace TallaTia.Libs.Skills.ClawHub;

/// <summary>
/// A skill listed by the online gallery, with the catalogue source that holds it, its id in that catalogue
/// ("owner/repo" or "owner/repo/slug") and how often it was installed.
/// </summary>
public sealed record ClawHubSkill(
    [property: JsonPropertyName("slug")] string Slug,
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("description")] string? Description,
    [property: JsonPropertyName("source")] string Source,
    [property: JsonPropertyName("id")] string? Id = null,
    [property: JsonPropertyName("installs")] int Installs = 0);

/// <summary>
/// Searches the online skill gallery: GET {base}/api/v1/skills/search?q=QUERY&amp;source=S&amp;limit=N answers
/// <c>{"skills":[{"slug","name","description","source","id","installs"}]}</c>. The gallery gathers several catalogue sources.
/// </summary>
public sealed class ClawHubClient
{
    public const string SourceInfoSh = "info.sh";
    public const string SourceSkillsRo = "skills.ro";

    private readonly HttpClient _httpClient;

    public ClawHubClient(HttpClient httpClient)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    /// <summary>
    /// Returns the skills matching <paramref name="query"/> (empty lists everything) from the given sources
    /// (none means all). A positive <paramref name="limit"/> caps the answer; the gallery's own cap applies
    /// otherwise. Answers naming another source than asked for are dropped.
    /// </summary>
    public async Task<IReadOnlyList<ClawHubSkill>> SearchAsync(
        string? query,
        IReadOnlyCollection<string>? sources = null,
        int limit = 0,
        CancellationToken cancellationToken = default)
    {
        if (_httpClient.BaseAddress is null)
        {
            throw new InvalidOperationException("The online skill gallery has no base address (TallaTia:Skills:OnlineApi:BaseAddress).");
        }

        var parameters = new List<string> { "q=" + Uri.EscapeDataString(query?.Trim() ?? string.Empty) };
        parameters.AddRange((sources ?? []).Select(source => "source=" + Uri.EscapeDataString(source)));
        if (limit > 0)
        {
            parameters.Add("limit=" + limit);
        }

        var response = await _httpClient.GetFromJsonAsync<SearchResponse>(
            "api/v1/skills/search?" + string.Join('&', parameters),
            cancellationToken).ConfigureAwait(false);
        IEnumerable<ClawHubSkill> skills = (response?.Skills ?? [])
            .Where(skill => !string.IsNullOrWhiteSpace(skill.Slug))
            .Where(skill => sources is not { Count: > 0 } || sources.Contains(skill.Source, StringComparer.OrdinalIgnoreCase));
        return (limit > 0 ? skills.Take(limit) : skills).ToList();
    }

    private sealed record SearchResponse([property: JsonPropertyName("skills")] List<ClawHubSkill>? Skills);
}
