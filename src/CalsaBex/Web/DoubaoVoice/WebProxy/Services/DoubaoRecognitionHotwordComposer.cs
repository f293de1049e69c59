/*
 * Merges manually supplied hotword context with project word-cloud context into one recognition
 * request config. Both texts are parsed into terms, and manual terms are placed ahead of project
 * terms before normalization. Combine mode is forced on only when a boosting table id and merged
 * terms exist and the caller either asked for it or gave no manual terms. Otherwise the caller's
 * value passes through unchanged.
 */
using System.Linq;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Services;

/// <summary>
/// 豆包热词配置组合结果。
/// </summary>
public sealed record DoubaoRecognitionHotwordConfig(
    string? ContextText,
    string? BoostingTableId,
    bool? CombineMode);

/// <summary>
/// 合并手动上下文与项目词云上下文。
/// </summary>
public sealed class DoubaoRecognitionHotwordComposer : IDoubaoRecognitionHotwordComposer
{
    /// <summary>
    /// 组合识别请求携带的热词配置。
    /// </summary>
    public DoubaoRecognitionHotwordConfig Compose(
        string? manualContextText,
        string? boostingTableId,
        bool? combineMode,
        string? projectContextText)
    {
        var manualTerms = DoubaoHotwordContextRules.ParseContextText(manualContextText);
        var projectTerms = DoubaoHotwordContextRules.ParseContextText(projectContextText);
        var mergedTerms = DoubaoHotwordContextRules.NormalizeLines(manualTerms.Concat(projectTerms));
        var hasManual = manualTerms.Count > 0;
        var normalizedBoosting = string.IsNullOrWhiteSpace(boostingTableId)
            ? null
            : boostingTableId.Trim();
        // For example, boosting " tbl " with combineMode null, no manual terms and two project
        // terms gives "tbl" and CombineMode true. With manual terms and combineMode false, it
        // stays false.
        var shouldCombine = normalizedBoosting is not null && (combineMode == true || !hasManual);

        return new DoubaoRecognitionHotwordConfig(
            ContextText: DoubaoHotwordContextRules.JoinContextText(mergedTerms),
            BoostingTableId: normalizedBoosting,
            CombineMode: shouldCombine && mergedTerms.Count > 0 ? true : combineMode);
    }
}
