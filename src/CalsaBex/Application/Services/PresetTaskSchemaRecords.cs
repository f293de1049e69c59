/*
 * Immutable records that describe a preset task's schema, covering its targets, its selectable
 * commands sorted into groups, and its parameters; they only hold data and none of them checks its
 * values.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Services;

public sealed record PresetTaskSchemaTarget(
    string Id,
    string Kind,
    string SelectionMode,
    bool Required,
    IReadOnlyList<string> AllowedAccessTypes,
    string? ScopeSource,
    string? RequestKey,
    string? ScopeRequestKey);

/// <summary>
/// Each command points to its group only through its GroupId string, not by holding the group
/// record.
/// </summary>
public sealed record PresetTaskSchemaCommands(
    string? ParameterId,
    string SelectionMode,
    IReadOnlyList<PresetTaskSchemaCommandGroup> Groups,
    IReadOnlyList<PresetTaskSchemaCommand> Commands);

public sealed record PresetTaskSchemaCommandGroup(
    string Id,
    string Title);

public sealed record PresetTaskSchemaCommand(
    string Id,
    string GroupId,
    string Label,
    string? Description,
    string Url);

/// <summary>
/// Options and Aliases are nullable, so a parameter can lack them entirely rather than only having
/// empty lists.
/// </summary>
public sealed record PresetTaskSchemaParameter(
    string Key,
    string Origin,
    string Producer,
    string ValueType,
    bool Required,
    string? Label,
    string? Hint,
    IReadOnlyList<PresetTaskParameterOption>? Options,
    IReadOnlyList<PresetTaskSchemaAlias>? Aliases);
