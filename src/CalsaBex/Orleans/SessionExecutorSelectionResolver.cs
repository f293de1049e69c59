/*
 * Maps proposal-session messages and statuses to one of three stage keys (generate, execute,
 * archive), converts those keys to and from fixed storage strings, and keeps per-stage executor
 * and hero-selection dictionaries up to date. A caller first resolves a stage key with
 * ResolveStageKey or TryResolveProposalMajorPhaseEntry, then passes that key, possibly null, to a
 * Sync method. The Sync method writes only when the value differs and returns whether it wrote.
 * CleanupLegacyExecutorState and the Normalize methods trim the maps to the three known keys, and
 * Normalize re-keys them by storage string. An executor type counts as usable only if
 * IsSupportedExecutorType lists it.
 */
using CalsaBex.Models;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Holds no state of its own; the Sync and Cleanup methods change only the dictionaries they
    /// are given.
    /// </summary>
    internal static class SessionExecutorSelectionResolver
    {
        /// <summary>
        /// ToStorageKey and TryParseStageKey both use these strings, so a key written by one parses
        /// back through the other; matching is ordinal and case-sensitive.
        /// </summary>
        internal const string StageGenerate = "generate";
        internal const string StageExecute = "execute";
        internal const string StageArchive = "archive";
        internal const string SourceStageHero = "stage-hero";

        /// <summary>
        /// Narrower than ResolveStageKey: only the association types that mark entry into a major
        /// phase map here, so None (a plain message) returns false even though it may
        /// belong to a stage.
        /// </summary>
        internal static bool TryResolveProposalMajorPhaseEntry(
            MessageAssociationType associationType,
            out ProposalStageExecutorKey stageKey)
        {
            switch (associationType)
            {
                case MessageAssociationType.ProposalGeneration:
                    stageKey = ProposalStageExecutorKey.Generate;
                    return true;
                case MessageAssociationType.ProposalExecution:
                    stageKey = ProposalStageExecutorKey.Execute;
                    return true;
                case MessageAssociationType.ProposalArchive:
                    stageKey = ProposalStageExecutorKey.Archive;
                    return true;
                // This branch covers None, Annotation and any other type, so an Annotation message
                // resolves to Generate in ResolveStageKey but is not a phase entry here; stageKey
                // is assigned default only to satisfy the out parameter.
                default:
                    stageKey = default;
                    return false;
            }
        }

        /// <summary>
        /// Returns false without writing when stageKey is null or the stored entry already names
        /// the same supported provider. Otherwise it writes a fresh entry stamped with nowUtc. For
        /// example, with Execute→CodexCli stored, passing CodexCli returns false and keeps the old
        /// LastUpdated, while passing KimiCli replaces the entry and returns true.
        /// </summary>
        internal static bool SyncStageExecutorMap(
            IDictionary<ProposalStageExecutorKey, StageExecutorInfo> stageExecutorMapByStageKey,
            ProposalStageExecutorKey? stageKey,
            AIProviderType executorType,
            DateTime nowUtc)
        {
            if (!stageKey.HasValue)
            {
                return false;
            }

            var normalizedStageKey = stageKey.Value;
            var nextExecutorInfo = BuildStageExecutorInfo(executorType, nowUtc);
            // An existing entry counts as unchanged only if its provider passes
            // IsSupportedExecutorType and equals executorType, so a stored unsupported provider is
            // always overwritten.
            if (stageExecutorMapByStageKey.TryGetValue(normalizedStageKey, out var currentExecutorInfo) &&
                TryResolveExecutorType(currentExecutorInfo, out var currentExecutorType) &&
                currentExecutorType == executorType &&
                currentExecutorInfo.ProviderType == executorType)
            {
                return false;
            }

            stageExecutorMapByStageKey[normalizedStageKey] = nextExecutorInfo;
            return true;
        }

        /// <summary>
        /// Same write-on-change rule as SyncStageExecutorMap, with equality decided field by field
        /// in AreSameSelection. If an equal but distinct instance is passed, the stored instance
        /// stays in place and false is returned. The selection's own StageKey is not compared with
        /// the map key.
        /// </summary>
        internal static bool SyncStageHeroSelectionMap(
            IDictionary<ProposalStageExecutorKey, StageHeroSelectionDto> stageHeroSelectionMapByStageKey,
            ProposalStageExecutorKey? stageKey,
            StageHeroSelectionDto selection)
        {
            if (!stageKey.HasValue)
            {
                return false;
            }

            var normalizedStageKey = stageKey.Value;
            if (stageHeroSelectionMapByStageKey.TryGetValue(normalizedStageKey, out var currentSelection) &&
                AreSameSelection(currentSelection, selection))
            {
                return false;
            }

            stageHeroSelectionMapByStageKey[normalizedStageKey] = selection;
            return true;
        }

        /// <summary>
        /// Non-proposal sessions always get null. Examples: Annotation gives Generate whatever the
        /// status; None with Drafting gives Generate; None with WaitingForReply and origin
        /// Reviewing also gives Generate.
        /// </summary>
        internal static ProposalStageExecutorKey? ResolveStageKey(
            MessageAssociationType associationType,
            SessionType sessionType,
            SessionStatus sessionStatus,
            SessionStatus? waitingOrigin = null)
        {
            if (sessionType != SessionType.Proposal)
            {
                return null;
            }

            // Plain messages (None) carry no stage of their own, so the stage comes from the session
            // status instead; every other association type fixes the stage directly.
            return associationType switch
            {
                MessageAssociationType.ProposalGeneration => ProposalStageExecutorKey.Generate,
                MessageAssociationType.Annotation => ProposalStageExecutorKey.Generate,
                MessageAssociationType.ProposalExecution => ProposalStageExecutorKey.Execute,
                MessageAssociationType.ProposalArchive => ProposalStageExecutorKey.Archive,
                MessageAssociationType.None => ResolveStageKeyFromStatus(sessionStatus, waitingOrigin),
                _ => null,
            };
        }

        /// <summary>
        /// Throws for any value outside the three stages, such as an out-of-range cast integer; the
        /// Normalize methods filter keys first so they never reach this throw.
        /// </summary>
        internal static string ToStorageKey(ProposalStageExecutorKey stageKey)
        {
            return stageKey switch
            {
                ProposalStageExecutorKey.Generate => StageGenerate,
                ProposalStageExecutorKey.Execute => StageExecute,
                ProposalStageExecutorKey.Archive => StageArchive,
                _ => throw new ArgumentOutOfRangeException(nameof(stageKey), stageKey, null),
            };
        }

        /// <summary>
        /// Null, empty or whitespace input fails at once. Otherwise only an exact ordinal match
        /// succeeds, so "Generate" or " generate" returns false with parsedStageKey left at
        /// default.
        /// </summary>
        internal static bool TryParseStageKey(string? stageKey, out ProposalStageExecutorKey parsedStageKey)
        {
            parsedStageKey = default;
            if (string.IsNullOrWhiteSpace(stageKey))
            {
                return false;
            }

            if (stageKey.Equals(StageGenerate, StringComparison.Ordinal))
            {
                parsedStageKey = ProposalStageExecutorKey.Generate;
                return true;
            }

            if (stageKey.Equals(StageExecute, StringComparison.Ordinal))
            {
                parsedStageKey = ProposalStageExecutorKey.Execute;
                return true;
            }

            if (stageKey.Equals(StageArchive, StringComparison.Ordinal))
            {
                parsedStageKey = ProposalStageExecutorKey.Archive;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the string-keyed StageExecutorMap entirely. It then drops out-of-range keys from
        /// both enum-keyed maps, and finally drops executor entries whose provider is unsupported.
        /// Hero selections are not filtered by executor type. Returns true if any of these steps
        /// removed something.
        /// </summary>
        internal static bool CleanupLegacyExecutorState(SessionState sessionState)
        {
            var hasChanged = false;

            if (sessionState.StageExecutorMap.Count > 0)
            {
                sessionState.StageExecutorMap.Clear();
                hasChanged = true;
            }

            // ToArray takes a snapshot of the matching keys before removal, because removing from
            // a Dictionary while enumerating its Keys throws.
            foreach (var stageKey in sessionState.StageExecutorMapByStageKey.Keys
                .Where(stageKey => stageKey is not (ProposalStageExecutorKey.Generate or ProposalStageExecutorKey.Execute or ProposalStageExecutorKey.Archive))
                .ToArray())
            {
                sessionState.StageExecutorMapByStageKey.Remove(stageKey);
                hasChanged = true;
            }

            foreach (var stageKey in sessionState.StageHeroSelectionMapByStageKey.Keys
                .Where(stageKey => stageKey is not (ProposalStageExecutorKey.Generate or ProposalStageExecutorKey.Execute or ProposalStageExecutorKey.Archive))
                .ToArray())
            {
                sessionState.StageHeroSelectionMapByStageKey.Remove(stageKey);
                hasChanged = true;
            }

            // Runs after the key pruning, so only the three known stages are left to check here.
            foreach (var stageKey in sessionState.StageExecutorMapByStageKey
                .Where(kvp => !IsSupportedExecutorType(kvp.Value.ProviderType))
                .Select(kvp => kvp.Key)
                .ToArray())
            {
                sessionState.StageExecutorMapByStageKey.Remove(stageKey);
                hasChanged = true;
            }

            return hasChanged;
        }

        /// <summary>
        /// Builds a new string-keyed dictionary holding the same value instances; for example
        /// {Execute→info} becomes {"execute"→info}. Provider types are not checked here, only keys.
        /// </summary>
        internal static Dictionary<string, StageExecutorInfo> NormalizeStageExecutorMap(
            IReadOnlyDictionary<ProposalStageExecutorKey, StageExecutorInfo> stageExecutorMapByStageKey)
        {
            // The key filter keeps ToStorageKey from throwing on out-of-range enum values.
            return stageExecutorMapByStageKey
                .Where(kvp => kvp.Key is ProposalStageExecutorKey.Generate or ProposalStageExecutorKey.Execute or ProposalStageExecutorKey.Archive)
                .ToDictionary(kvp => ToStorageKey(kvp.Key), kvp => kvp.Value);
        }

        internal static Dictionary<string, StageHeroSelectionDto> NormalizeStageHeroSelectionMap(
            IReadOnlyDictionary<ProposalStageExecutorKey, StageHeroSelectionDto> stageHeroSelectionMapByStageKey)
        {
            return stageHeroSelectionMapByStageKey
                .Where(kvp => kvp.Key is ProposalStageExecutorKey.Generate or ProposalStageExecutorKey.Execute or ProposalStageExecutorKey.Archive)
                .ToDictionary(kvp => ToStorageKey(kvp.Key), kvp => kvp.Value);
        }

        /// <summary>
        /// Returns null both when stageKey is null and when the map has no entry for it.
        /// </summary>
        private static StageHeroSelectionDto? TryResolveStageHeroSelection(
            IReadOnlyDictionary<ProposalStageExecutorKey, StageHeroSelectionDto> stageHeroSelectionMapByStageKey,
            ProposalStageExecutorKey? stageKey)
        {
            if (stageKey.HasValue && stageHeroSelectionMapByStageKey.TryGetValue(stageKey.Value, out var selection))
            {
                return selection;
            }

            return null;
        }

        /// <summary>
        /// Fails with executorType left at default when the selection names a provider outside the
        /// supported list.
        /// </summary>
        private static bool TryResolveStageHeroExecutor(
            StageHeroSelectionDto selection,
            out AIProviderType executorType)
        {
            if (IsSupportedExecutorType(selection.ExecutorType))
            {
                executorType = selection.ExecutorType;
                return true;
            }

            executorType = default;
            return false;
        }

        /// <summary>
        /// Returns HeroId only when the selection exists, its executor is supported and equal to
        /// executorType, and HeroId is not blank; a CodexCli selection queried with GeminiCli gives
        /// null.
        /// </summary>
        private static string? TryResolveStageHeroId(
            StageHeroSelectionDto? selection,
            AIProviderType executorType)
        {
            if (selection is null || !IsSupportedExecutorType(selection.ExecutorType))
            {
                return null;
            }

            if (selection.ExecutorType != executorType || string.IsNullOrWhiteSpace(selection.HeroId))
            {
                return null;
            }

            return selection.HeroId;
        }

        /// <summary>
        /// Succeeds only when the stage has a stored entry whose provider is supported; a missing
        /// key, a null stageKey or an unsupported provider all give false with executorType at
        /// default.
        /// </summary>
        private static bool TryResolveInheritedExecutor(
            IReadOnlyDictionary<ProposalStageExecutorKey, StageExecutorInfo> stageExecutorMapByStageKey,
            ProposalStageExecutorKey? stageKey,
            out AIProviderType executorType)
        {
            if (stageKey.HasValue &&
                stageExecutorMapByStageKey.TryGetValue(stageKey.Value, out var stageExecutorInfo) &&
                TryResolveExecutorType(stageExecutorInfo, out executorType))
            {
                return true;
            }

            executorType = default;
            return false;
        }

        /// <summary>
        /// A new field added to StageHeroSelectionDto must also be compared here, or
        /// SyncStageHeroSelectionMap will not store changes made only to that field.
        /// </summary>
        private static bool AreSameSelection(StageHeroSelectionDto left, StageHeroSelectionDto right)
        {
            return left.StageKey == right.StageKey
                && left.ScriptKey == right.ScriptKey
                && left.ScenarioName == right.ScenarioName
                && left.HeroId == right.HeroId
                && left.HeroName == right.HeroName
                && left.HeroIcon == right.HeroIcon
                && left.ExecutorType == right.ExecutorType
                && left.UsedFallback == right.UsedFallback
                && left.SelectionSource == right.SelectionSource;
        }

        private static StageExecutorInfo BuildStageExecutorInfo(
            AIProviderType executorType,
            DateTime nowUtc)
        {
            // Builds a new entry on every call; SyncStageExecutorMap stores it only when the map
            // actually changes.
            return new StageExecutorInfo
            {
                ProviderType = executorType,
                LastUpdated = nowUtc,
            };
        }

        private static bool TryResolveExecutorType(
            StageExecutorInfo stageExecutorInfo,
            out AIProviderType executorType)
        {
            if (IsSupportedExecutorType(stageExecutorInfo.ProviderType))
            {
                executorType = stageExecutorInfo.ProviderType;
                return true;
            }

            executorType = default;
            return false;
        }

        private static ProposalStageExecutorKey? ResolveStageKeyFromStatus(
            SessionStatus status,
            SessionStatus? waitingOrigin)
        {
            // A WaitingForReply status resolves through the status it was waiting from; with no origin
            // given it is treated as Executing, so a bare WaitingForReply maps to the Execute stage.
            var statusForStageResolution = status == SessionStatus.WaitingForReply
                ? waitingOrigin ?? SessionStatus.Executing
                : status;

            // Openspecing gives Generate, Completed gives Execute and Archiving gives Archive. Any
            // unlisted status, including a waiting origin that is itself WaitingForReply, gives
            // null.
            return statusForStageResolution switch
            {
                SessionStatus.Init => ProposalStageExecutorKey.Generate,
                SessionStatus.Drafting => ProposalStageExecutorKey.Generate,
                SessionStatus.Optimizing => ProposalStageExecutorKey.Generate,
                SessionStatus.Openspecing => ProposalStageExecutorKey.Generate,
                SessionStatus.Reviewing => ProposalStageExecutorKey.Generate,
                SessionStatus.Executing => ProposalStageExecutorKey.Execute,
                SessionStatus.ExecutionCompleted => ProposalStageExecutorKey.Execute,
                SessionStatus.Completed => ProposalStageExecutorKey.Execute,
                SessionStatus.Archived => ProposalStageExecutorKey.Archive,
                SessionStatus.Archiving => ProposalStageExecutorKey.Archive,
                _ => null,
            };
        }

        /// <summary>
        /// Acts as the allow-list for executors; a null argument returns false. A provider left out
        /// of this list has its entries removed by CleanupLegacyExecutorState and rewritten on
        /// every SyncStageExecutorMap call.
        /// </summary>
        private static bool IsSupportedExecutorType(AIProviderType? executorType)
        {
            return executorType is AIProviderType.ClaudeCodeCli or
                AIProviderType.CodexCli or
                AIProviderType.GitHubCopilot or
                AIProviderType.HermesCli or
                AIProviderType.CodebuddyCli or
                AIProviderType.OpenCodeCli or
                AIProviderType.KimiCli or
                AIProviderType.IFlowCli or
                AIProviderType.QoderCli or
                AIProviderType.GeminiCli or
                AIProviderType.KiroCli;
        }
    }
}
