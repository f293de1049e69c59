/*
 * Turns an OpenCode model catalog snapshot into two shapes: model catalog entry states bound to
 * the OpenCode CLI agent setting, and a status DTO for reporting. Callers resolve the agent CLI id
 * from the settings list with ResolveOpenCodeAgentCliId and pass it to ToModelCatalogEntries,
 * where a missing id yields no entries. ToStatusDto needs only the snapshot and passes its refresh
 * metadata through, converting only the timestamps.
 */
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

internal static class OpenCodeModelCatalogProjection
{
    public const string SystemCatalogUserId = "__system-opencode-model-catalog__";
    public const string SystemSourceLabel = "hero.catalogCopy.sources.aiProvidersOpenCodeCli";
    public const string SystemSource = "system-default";

    public static string? ResolveOpenCodeAgentCliId(IReadOnlyList<HeroAgentCliSettingConfiguration> settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // The first OpenCodeCli setting wins when several exist, and null comes back when none
        // does.
        return settings.FirstOrDefault(item => item.ProviderType == AIProviderType.OpenCodeCli)?.Id;
    }

    public static List<ModelCatalogEntryState> ToModelCatalogEntries(
        OpenCodeModelCatalogSnapshot snapshot,
        string? agentCliId)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // A null or whitespace id returns an empty list before any entry is read, though a null
        // snapshot still throws first.
        if (string.IsNullOrWhiteSpace(agentCliId))
        {
            return [];
        }

        // Blank entries are filtered before Select, so the index counts kept entries only: if
        // entry 0 has a blank ModelId and entries 1 and 2 are valid, they get SortOrder 1000 and
        // 1001.
        return snapshot.Entries
            .Where(entry => !string.IsNullOrWhiteSpace(entry.ModelId) && !string.IsNullOrWhiteSpace(entry.QualifiedModelId))
            .Select((entry, index) => new ModelCatalogEntryState
            {
                Id = entry.QualifiedModelId,
                AgentCliId = agentCliId.Trim(),
                Family = entry.ProviderId,
                Name = entry.ModelId,
                Summary = null,
                Icon = null,
                SourceLabel = SystemSourceLabel,
                SortOrder = 1000 + index,
                DefaultParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["model"] = entry.QualifiedModelId
                },
                FieldConstraints =
                [
                    new ModelFieldConstraintState
                    {
                        // This key matches the DefaultParameters key, so the qualified model id is
                        // required and cannot be edited.
                        Key = "model",
                        IsRequired = true,
                        IsReadOnly = true
                    }
                ]
            })
            .ToList();
    }

    /// <summary>
    /// Unlike ToModelCatalogEntries, every entry is copied with no blank filtering, and null
    /// timestamps stay null.
    /// </summary>
    public static OpenCodeModelCatalogStatusDto ToStatusDto(OpenCodeModelCatalogSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        return new OpenCodeModelCatalogStatusDto
        {
            Entries = snapshot.Entries
                .Select(entry => new OpenCodeModelCatalogEntryDto
                {
                    ProviderId = entry.ProviderId,
                    ModelId = entry.ModelId,
                    QualifiedModelId = entry.QualifiedModelId
                })
                .ToList(),
            LastAttemptedAt = snapshot.LastAttemptedAt?.UtcDateTime,
            LastSuccessfulRefreshAt = snapshot.LastSuccessfulRefreshAt?.UtcDateTime,
            IsStale = snapshot.IsStale,
            Source = snapshot.Source,
            LastError = snapshot.LastError,
            RefreshDurationMs = snapshot.RefreshDurationMs
        };
    }
}
