namespace CalsaBex.Application.Services;

/// <summary>
/// Whether this machine meets a preset's requirements, one item per requirement.
/// </summary>
public sealed record PresetTaskRequirementCheckResult(
    string PresetTaskId,
    bool AllPassed,
    IReadOnlyList<PresetTaskRequirementCheckItem> Requirements);

public sealed record PresetTaskRequirementCheckItem(
    string Type,
    string Name,
    bool Passed,
    string Message,
    IReadOnlyList<PresetTaskRequirementCheckDiagnostic> Diagnostics);

public sealed record PresetTaskRequirementCheckDiagnostic(string Code, string Message);
