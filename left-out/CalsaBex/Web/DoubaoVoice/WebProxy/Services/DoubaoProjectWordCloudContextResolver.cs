/*
 * Builds speech-recognition hotword context text for a project. The id string is parsed as a Guid,
 * and the project is looked up through a repository taken from a new DI scope. The word-cloud
 * prompt context is then loaded by the project's path and its terms are flattened into normalized,
 * joined text. A blank or unparsable id, a missing project or a blank path yields null instead of
 * an error.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Services;

/// <summary>
/// 从项目词云缓存中解析可复用的识别热词上下文。
/// </summary>
public sealed class DoubaoProjectWordCloudContextResolver(
    IServiceScopeFactory scopeFactory,
    ProposalWordCloudService proposalWordCloudService,
    ILogger<DoubaoProjectWordCloudContextResolver> logger)
    : IDoubaoProjectWordCloudContextResolver
{
    /// <summary>
    /// 按项目标识读取词云上下文并拼接为语音识别热词文本。
    /// </summary>
    public async Task<string?> ResolveContextTextAsync(string? projectId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(projectId))
        {
            return null;
        }

        ProjectId project;
        // Any exception from trimming, parsing or wrapping the id is logged at debug level and
        // turned into null, so a malformed id does not fail the caller.
        try
        {
            project = ProjectId.From(Guid.Parse(projectId.Trim()));
        }
        catch (Exception exception)
        {
            logger.LogDebug(exception, "Ignoring invalid voice-recognition projectId {ProjectId}", projectId);
            return null;
        }

        // The repository is resolved from a scope created for this call and disposed when the
        // method returns.
        using var scope = scopeFactory.CreateScope();
        var projectRepository = scope.ServiceProvider.GetRequiredService<IProjectRepository>();
        var projectRecord = await projectRepository.FindAsync(project);
        if (projectRecord is null || string.IsNullOrWhiteSpace(projectRecord.Path))
        {
            return null;
        }

        var context = await proposalWordCloudService.LoadPromptContextAsync(projectRecord.Path, cancellationToken);
        var candidates = DoubaoHotwordContextRules.NormalizeLines(EnumerateCandidates(context));
        return DoubaoHotwordContextRules.JoinContextText(candidates);
    }

    /// <summary>
    /// Items are yielded lazily, and NormalizeLines receives them in this order: each item's Term,
    /// then the canonical terms, then each item's ClassicPhrasing.
    /// </summary>
    private static IEnumerable<string> EnumerateCandidates(ProposalOptimizationWordCloudContextDto context)
    {
        foreach (var item in context.HighFrequencyTerms)
        {
            yield return item.Term;
        }

        foreach (var term in context.CanonicalTerms)
        {
            yield return term;
        }

        foreach (var item in context.HighFrequencyTerms)
        {
            yield return item.ClassicPhrasing;
        }
    }
}
