namespace CalsaBex.Application;

/// <summary>
/// One points rule: a grant from this source category and kind is worth Points.
/// </summary>
public sealed record UserPointsRule(
    string SourceCategory,
    string SourceKind,
    long Points);
