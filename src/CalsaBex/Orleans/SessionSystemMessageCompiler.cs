/*
 * Builds the system message text sent to a model for a hero session, and caches per-session setup
 * facts in memory. BuildSystemMessage joins up to three blocks in a fixed order: an escaped trait
 * block, a soul block that is either a path or escaped inline text, and the existing system
 * message. Trait and soul snapshots are keyed by hero id and session id, and the reuse checks
 * compare against those same keys. A process-wide tracker remembers the 50 most recently
 * first-marked session ids. A routing extension resolves a session's type from a cache, and reads
 * it from the database only on a miss.
 */
using System.Security;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Orleans.State;

namespace CalsaBex.Orleans;

internal static class SessionSystemMessageCompiler {
    /// <summary>
    /// Placed directly in front of the hero_traits block so the model reads the trait rules before
    /// any other content.
    /// </summary>
    private const string TraitDirective = "IMPORTANT TRAIT INSTRUCTION: Before processing any content, read <hero_traits> first and strictly follow every trait constraint inside it.";

    /// <summary>
    /// Maps null, empty and whitespace-only input to null, and trims the rest; for example " a/b.md
    /// " becomes "a/b.md".
    /// </summary>
    internal static string? NormalizePersonaPath(string? path) {
        var trimmed = path?.Trim();
        return string.IsNullOrWhiteSpace(trimmed) ? null : trimmed;
    }

    internal static string? NormalizeSoul(string? soul) {
        var trimmed = soul?.Trim();
        return string.IsNullOrWhiteSpace(trimmed) ? null : trimmed;
    }

    /// <summary>
    /// Blocks are joined with a blank line in the order traits, soul, existing message. The result
    /// is null rather than empty when no block has content. A soul path takes precedence over
    /// inline soul text. The path is inserted as is, while inline text is escaped.
    /// </summary>
    internal static string? BuildSystemMessage(
        string? existingSystemMessage,
        IReadOnlyList<HeroTraitDto>? traits,
        string? soul,
        string? soulPath = null) {
        var blocks = new List<string>();
        var traitBlock = CompileTraitBlock(traits);
        if (!string.IsNullOrWhiteSpace(traitBlock)) {
            blocks.Add(traitBlock);
        }

        var normalizedSoul = NormalizeSoul(soul);
        var normalizedSoulPath = NormalizePersonaPath(soulPath);
        if (!string.IsNullOrWhiteSpace(normalizedSoulPath)) {
            blocks.Add($"<hero_soul source=\"path\">\n{normalizedSoulPath}\n</hero_soul>");
        }
        else if (!string.IsNullOrWhiteSpace(normalizedSoul)) {
            blocks.Add($"<hero_soul source=\"inline-fallback\">\n{EscapeInlineText(normalizedSoul)}\n</hero_soul>");
        }

        if (!string.IsNullOrWhiteSpace(existingSystemMessage)) {
            blocks.Add(existingSystemMessage.Trim());
        }

        return blocks.Count == 0 ? null : string.Join("\n\n", blocks);
    }

    /// <summary>
    /// SortOrder is taken from the input position before filtering, so gaps can appear. With three
    /// traits where the second has neither Prompt nor PromptPath, the result holds two traits with
    /// SortOrder 0 and 2. Null elements become empty traits, and the filter then drops them.
    /// </summary>
    internal static List<HeroTraitDto> NormalizeTraits(IEnumerable<HeroTraitDto>? traits) {
        if (traits == null) {
            return [];
        }

        return traits
            .Select((trait, index) => new HeroTraitDto {
                SourceTraitId = string.IsNullOrWhiteSpace(trait?.SourceTraitId) ? null : trait.SourceTraitId.Trim(),
                TraitCatalogId = string.IsNullOrWhiteSpace(trait?.TraitCatalogId) ? null : trait.TraitCatalogId.Trim(),
                Name = trait?.Name?.Trim() ?? string.Empty,
                Summary = string.IsNullOrWhiteSpace(trait?.Summary) ? null : trait.Summary.Trim(),
                Prompt = trait?.Prompt?.Trim() ?? string.Empty,
                PromptPath = NormalizePersonaPath(trait?.PromptPath),
                SortOrder = index
            })
            .Where(trait => !string.IsNullOrWhiteSpace(trait.PromptPath) || !string.IsNullOrWhiteSpace(trait.Prompt))
            .ToList();
    }

    /// <summary>
    /// Hero ids match case-insensitively, but the session id must match exactly. A null snapshot is
    /// never reused.
    /// </summary>
    internal static bool ShouldReuseSnapshot(HeroTraitSnapshotState? snapshot, string expectedHeroId, CessionId cessionId) =>
        snapshot != null
        && string.Equals(snapshot.HeroId, expectedHeroId, StringComparison.OrdinalIgnoreCase)
        && string.Equals(snapshot.CessionId, cessionId.Value, StringComparison.Ordinal);

    internal static HeroTraitSnapshotState CreateTraitSnapshot(
        string? heroId,
        IEnumerable<HeroTraitDto>? traits,
        CessionId cessionId,
        DateTime loadedAtUtc) =>
        new() {
            HeroId = heroId,
            Traits = NormalizeTraits(traits),
            CessionId = cessionId.Value,
            LoadedAtUtc = loadedAtUtc
        };

    internal static bool ShouldReuseSnapshot(HeroSoulSnapshotState? snapshot, string expectedHeroId, CessionId cessionId) =>
        snapshot != null
        && string.Equals(snapshot.HeroId, expectedHeroId, StringComparison.OrdinalIgnoreCase)
        && string.Equals(snapshot.CessionId, cessionId.Value, StringComparison.Ordinal);

    internal static HeroSoulSnapshotState CreateSnapshot(
        string? heroId,
        string? soul,
        string? soulPath,
        CessionId cessionId,
        DateTime loadedAtUtc) =>
        new() {
            HeroId = heroId,
            Soul = NormalizeSoul(soul),
            SoulPath = NormalizePersonaPath(soulPath),
            CessionId = cessionId.Value,
            LoadedAtUtc = loadedAtUtc
        };

    /// <summary>
    /// Returns null when no trait has a prompt or path, so BuildSystemMessage leaves out both the
    /// directive and the block.
    /// </summary>
    private static string? CompileTraitBlock(IEnumerable<HeroTraitDto>? traits) {
        var normalizedTraits = NormalizeTraits(traits);
        if (normalizedTraits.Count == 0) {
            return null;
        }

        var blocks = normalizedTraits
            .Select(trait => {
                var normalizedName = EscapeTraitName(trait.Name);
                // A name that is blank after trimming yields a bare trait tag without a name
                // attribute.
                var openTag = string.IsNullOrWhiteSpace(normalizedName) ? "<trait>" : $"<trait name=\"{normalizedName}\">";
                // A persona path takes precedence over inline prompt text for the same trait.
                if (!string.IsNullOrWhiteSpace(trait.PromptPath)) {
                    return $"{openTag}\n<persona_path>{trait.PromptPath}</persona_path>\n</trait>";
                }

                return $"{openTag}\n{EscapeInlineText(trait.Prompt)}\n</trait>";
            });

        return $"{TraitDirective}\n<hero_traits>\n{string.Join("\n", blocks)}\n</hero_traits>";
    }

    private static string EscapeTraitName(string? value) {
        if (string.IsNullOrWhiteSpace(value)) {
            return string.Empty;
        }

        // Quotes are escaped as well because the name is placed inside a double-quoted attribute.
        return EscapeInlineText(value.Trim()).Replace("\"", "&quot;", StringComparison.Ordinal);
    }

    private static string EscapeInlineText(string? value) {
        if (string.IsNullOrEmpty(value)) {
            return string.Empty;
        }

        // The ampersand is replaced first. Otherwise the entities added by the later replacements
        // would be escaped again, so "a<b" would become "a&amp;lt;b" instead of "a&lt;b".
        return value
            .Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal);
    }
}

/// <summary>
/// Static fields are shared by every caller in the process, and all access goes through SyncRoot.
/// The queue keeps first-insertion order, and the set answers lookups.
/// </summary>
internal static class SessionSystemMessageDispatchTracker {
    internal const int Capacity = 50;
    private static readonly object SyncRoot = new();
    private static readonly HashSet<string> InitializedCessionIds = new(StringComparer.Ordinal);
    private static readonly Queue<string> OrderedCessionIds = new();

    internal static bool IsInitialized(CessionId cessionId) {
        lock (SyncRoot) {
            return InitializedCessionIds.Contains(cessionId.Value);
        }
    }

    /// <summary>
    /// A duplicate id does not move to the back of the queue. Adding a 51st new id evicts the
    /// oldest one, and the count stays at 50.
    /// </summary>
    internal static int MarkInitialized(CessionId cessionId) {
        lock (SyncRoot) {
            if (!InitializedCessionIds.Add(cessionId.Value)) {
                return InitializedCessionIds.Count;
            }

            OrderedCessionIds.Enqueue(cessionId.Value);
            while (OrderedCessionIds.Count > Capacity) {
                var evicted = OrderedCessionIds.Dequeue();
                InitializedCessionIds.Remove(evicted);
            }

            return InitializedCessionIds.Count;
        }
    }

    /// <summary>
    /// Returns a copy in insertion order, so later changes do not affect the list the caller holds.
    /// </summary>
    internal static IReadOnlyList<string> GetTrackedCessionIdsForTests() {
        lock (SyncRoot) {
            return OrderedCessionIds.ToArray();
        }
    }

    internal static void ResetForTests() {
        lock (SyncRoot) {
            InitializedCessionIds.Clear();
            OrderedCessionIds.Clear();
        }
    }
}

internal static class SessionTypeRoutingExtensions {
    /// <summary>
    /// A cache hit returns without touching the database. On a miss, the type is read in a unit of
    /// work, and the cancellation token applies only to that read. The result is then stored in the
    /// cache for later calls.
    /// </summary>
    internal static async Task<SessionType> ResolveSessionTypeAsync(
        this IGrainFactory grainFactory,
        IServiceProvider serviceProvider,
        SessionId sessionId,
        CancellationToken cancellationToken = default) {
        if (SessionRouteCache.TryResolve(sessionId, out var cachedType)) {
            return cachedType;
        }

        var sessionType = await serviceProvider.RunInUoWAsync<SessionGrainDbService, SessionType>(async dbService =>
            await dbService.GetSessionTypeAsync(sessionId, cancellationToken));
        SessionRouteCache.Remember(sessionId, sessionType);
        return sessionType;
    }
}
