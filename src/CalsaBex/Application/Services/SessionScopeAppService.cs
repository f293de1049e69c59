/*
 * Produces a scope suggestion for a free-text request. It validates the text, then runs the
 * caller's candidates through the hint-card resolver. When asked, it adds directory candidates
 * built from the full project list, then hands the combined list to the AI grain. Truncation flags
 * from the resolver, the directory builder and the grain are combined into one flag. The
 * directory's layering is attached to the result. Two grain failure kinds become business
 * exceptions.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;
using CalsaBex.Application.ScopeSuggestion;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed class SessionScopeAppService : ISessionScopeAppService
{
    private readonly global::Orleans.IGrainFactory _grainFactory;
    private readonly ScopeHintCardResolver _hintCardResolver;
    private readonly ScopeDirectoryBuilder _directoryBuilder;
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly ILogger<SessionScopeAppService> _logger;

    public SessionScopeAppService(
        global::Orleans.IGrainFactory grainFactory,
        ScopeHintCardResolver hintCardResolver,
        ScopeDirectoryBuilder directoryBuilder,
        IRootServiceProvider rootServiceProvider,
        ILogger<SessionScopeAppService> logger)
    {
        _grainFactory = grainFactory;
        _hintCardResolver = hintCardResolver;
        _directoryBuilder = directoryBuilder;
        _rootServiceProvider = rootServiceProvider;
        _logger = logger;
    }

    public async Task<ScopeSuggestionResultDto> SuggestScopeSelectionAsync(
        ScopeSuggestionRequestDto request,
        CancellationToken cancellationToken = default)
    {
        // A null request throws before any work, while text that is empty or whitespace-only is
        // rejected with a business code instead.
        ArgumentNullException.ThrowIfNull(request);

        if (string.IsNullOrWhiteSpace(request.RequestText))
        {
            throw new BusinessException("scope.request_invalid");
        }

        // A null candidate list is passed as an empty list, so the resolver never receives null.
        var resolved = await _hintCardResolver.ResolveAsync(
            request.ProjectId,
            request.RequestText,
            request.Candidates ?? new List<ScopeCandidateDto>(),
            cancellationToken);
        // Copied into a new list so the directory candidates can be appended below.
        var candidates = resolved.Candidates.ToList();
        var truncated = resolved.Truncated;
        ScopeDirectoryLayeringDto? layering = null;

        if (request.IncludeOtherProjects)
        {
            // The project list is loaded only when other projects are requested, through the root
            // service provider's unit-of-work helper.
            var projects = await _rootServiceProvider.RunInUoWAsync<IProjectRepository, List<Project>>(
                repository => repository.GetListAsync());
            // The directory gets whatever remains of a fixed 24,000 budget after the resolved
            // cards: if CardTextLength reports 6,000 for them, BuildAsync receives 18,000.
            var remainingBudget = 24_000 - ScopeHintCardResolver.CardTextLength(candidates);
            var directory = await _directoryBuilder.BuildAsync(
                request.ProjectId,
                request.RequestText,
                candidates.Count,
                remainingBudget,
                projects,
                cancellationToken);
            candidates.AddRange(directory.Candidates);
            // The OR keeps the flag true once either source has truncated.
            truncated |= directory.Truncated;
            layering = directory.Layering;
        }

        // A new request is built so the caller's object is left unchanged; only the candidate list
        // differs from the original.
        var effectiveRequest = new ScopeSuggestionRequestDto
        {
            RequestText = request.RequestText,
            ProjectId = request.ProjectId,
            Candidates = candidates,
            Locale = request.Locale,
            IncludeOtherProjects = request.IncludeOtherProjects,
        };

        var grain = _grainFactory.GetAIGrain();
        var result = await grain.SuggestScopeSelectionAsync(effectiveRequest);
        // The token is not passed to the grain, so cancellation is only observed after the grain
        // call returns.
        cancellationToken.ThrowIfCancellationRequested();

        // Any other failure value falls through, and the result is returned normally.
        switch (result.Failure)
        {
            case ScopeSuggestionFailureKind.InvalidResponse:
                throw new BusinessException("scope.invalid_response");
            case ScopeSuggestionFailureKind.ProviderUnavailable:
                throw new BusinessException("scope.provider_unavailable");
        }

        result.Truncated = result.Truncated || truncated;
        // Layering is replaced outright and stays null when other projects were not included.
        result.Layering = layering;

        _logger.LogInformation(
            "Smart Scope suggested {EditableCount} editable and {ReferenceCount} reference items; dropped {DroppedCount}.",
            result.Editable.Count,
            result.Reference.Count,
            result.DroppedCount);

        return result;
    }
}
