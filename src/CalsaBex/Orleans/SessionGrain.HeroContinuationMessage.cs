/*
 * Builds the pending message that hands an ongoing session over to another hero. It loads the
 * project and resolves repository-scope instructions, and stops with a business exception if they
 * cannot be resolved. It then picks a message mode from the session's type, status and stage and
 * from the mode of the latest plain user message. Finally it records a continuation that links a
 * fresh cession id to the current one and renders it into an edit or readonly prompt. Each
 * database read runs inside its own unit-of-work scope.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Services;
using CalsaBex.Models;
using CalsaBex.Orleans.Handlers;
using CalsaBex.Orleans.Models;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    private async Task<PendingMessage> BuildHeroContinuationAsync(
        Session session,
        ResolvedChatHero target,
        ProposalStageExecutorKey? stage,
        string? previousAgentName)
    {
        var locale = await ResolveUserMessageLocaleAsync();
        var heroSummary = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, Project>(db =>
            db.GetProjectAsync(session.ProjectId));
        var repositoryStep = await ProposalSessionGrain.ResolveRepositoryScopeStepAsync(
            session.Metadata,
            session.ProjectId,
            heroSummary,
            locale,
            () => _serviceProvider.GetRequiredService<SelectAllRepositoryResolver>(),
            _logger,
            session.Id,
            false);
        // A failure here aborts the switch before any history is read or any new cession id is
        // generated.
        if (repositoryStep.FailureMessage is not null)
        {
            throw new BusinessException(
                SwitchInvalidStateCode,
                repositoryStep.FailureMessage);
        }

        var messages = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, List<SessionMessage>>(db =>
            db.GetStructuredSessionMessagesAsync(session.Id));
        // Only user messages with text, image or document content and no tool result count, so
        // tool replies cannot set the mode; with no such message the inherited mode is null.
        var inheritedMode = messages
            .Where(message => message.Type == MessageType.User &&
                              message.ContentBlocks.Any(block =>
                                  block is TextContentBlock or ImageContentBlock or DocumentContentBlock) &&
                              !message.ContentBlocks.Any(block => block is ToolResultContentBlock))
            .OrderByDescending(message => message.Timestamp)
            .Select(message => (MessageMode?)message.Mode)
            .FirstOrDefault();

        var mode = ResolveHeroContinuationMode(session.Type, session.Status, stage, inheritedMode);
        var continuation = new HeroContinuation
        {
            HeroId = target.HeroId,
            ExecutorType = target.ExecutorType,
            CessionId = CessionId.New(),
            PreviousCessionId = _state.State.CessionId,
            StageKey = stage,
            SettledStatus = session.Status,
            HistoryMessageId = Guid.NewGuid(),
            PreviousAgentName = previousAgentName,
            NewAgentName = ResolveAgentDisplayName(target.Summary.Name, target.HeroId)
        };
        var prompt = BuildHeroContinuationPrompt(
            session.Id,
            session.Type,
            continuation,
            mode,
            repositoryStep.Instructions,
            locale);

        // Only Edit produces an editable message; every other resolved mode falls back to
        // readonly.
        var pendingMessage = mode == MessageMode.Edit
            ? PendingMessage.Edit(prompt)
            : PendingMessage.Readonly(prompt);
        pendingMessage = pendingMessage with { Continuation = continuation };
        return pendingMessage;
    }

    /// <summary>
    /// Each call opens its own unit of work rather than joining a caller's scope.
    /// </summary>
    private async Task<List<SessionMessage>> GetStructuredSessionMessagesAsync(SessionId sessionId)
    {
        return await _serviceProvider.RunInUoWAsync<SessionGrainDbService, List<SessionMessage>>(dbService =>
            dbService.GetStructuredSessionMessagesAsync(sessionId));
    }
}
