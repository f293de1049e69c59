/*
 * Picks the AI provider type that should run the current step of a session. Chat sessions use
 * their chat executor type. Proposal sessions map their status to a generate, execute or archive
 * stage, and that stage name is then looked up in two maps. Other session types get null.
 */
using System;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

internal static class SessionStageExecutorResolver
{
    public static AIProviderType? ResolveScheduledSendExecutorType(SessionResponseDto snapshot) =>
        snapshot.Type switch
        {
            SessionType.Chat => snapshot.ChatExecutorType,
            SessionType.Proposal => ResolveCurrentProposalExecutorType(snapshot),
            _ => null,
        };

    public static AIProviderType? ResolveCurrentProposalExecutorType(SessionResponseDto snapshot)
    {
        if (snapshot.Type != SessionType.Proposal)
        {
            return null;
        }

        // Null here means the status has no stage, so no executor is chosen.
        var stageKey = ResolveCurrentProposalStageKey(snapshot.Status, snapshot.PreviousStatus);
        if (stageKey is null)
        {
            return null;
        }

        // These lowercase names are matched against map keys ignoring case, so a key of "Execute"
        // still matches.
        var stageName = stageKey switch
        {
            ProposalStageExecutorKey.Generate => "generate",
            ProposalStageExecutorKey.Execute => "execute",
            ProposalStageExecutorKey.Archive => "archive",
            _ => null,
        };

        if (stageName is null)
        {
            return null;
        }

        // The hero selection map takes precedence over the stage executor map, and within each map
        // the first matching key wins.
        if (snapshot.StageHeroSelectionMap is not null)
        {
            foreach (var (key, heroSelection) in snapshot.StageHeroSelectionMap)
            {
                if (string.Equals(key, stageName, StringComparison.OrdinalIgnoreCase))
                {
                    return heroSelection.ExecutorType;
                }
            }
        }

        // Used only when the hero map is null or has no entry for the stage.
        if (snapshot.StageExecutorMap is not null)
        {
            foreach (var (key, exactInfo) in snapshot.StageExecutorMap)
            {
                if (string.Equals(key, stageName, StringComparison.OrdinalIgnoreCase))
                {
                    return exactInfo.ProviderType;
                }
            }
        }

        // Null when neither map has an entry for the stage.
        return null;
    }

    private static ProposalStageExecutorKey? ResolveCurrentProposalStageKey(
        SessionStatus status,
        SessionStatus? previousStatus)
    {
        // A session waiting for a reply is treated as if it were still in its prior status. With no
        // prior status it falls back to Executing, which maps to the execute stage.
        var effectiveStatus = status == SessionStatus.WaitingForReply
            ? previousStatus ?? SessionStatus.Executing
            : status;

        // Completed counts as the execute stage, not generate. For example, WaitingForReply with a
        // previous status of Reviewing resolves to Generate, and WaitingForReply with no previous
        // status resolves to Execute.
        return effectiveStatus switch
        {
            SessionStatus.Init => ProposalStageExecutorKey.Generate,
            SessionStatus.Drafting => ProposalStageExecutorKey.Generate,
            SessionStatus.Optimizing => ProposalStageExecutorKey.Generate,
            SessionStatus.Openspecing => ProposalStageExecutorKey.Generate,
            SessionStatus.Reviewing => ProposalStageExecutorKey.Generate,
            SessionStatus.Completed => ProposalStageExecutorKey.Execute,
            SessionStatus.Executing => ProposalStageExecutorKey.Execute,
            SessionStatus.ExecutionCompleted => ProposalStageExecutorKey.Execute,
            SessionStatus.Archiving => ProposalStageExecutorKey.Archive,
            SessionStatus.Archived => ProposalStageExecutorKey.Archive,
            _ => null,
        };
    }
}
