/*
 * Immutable records for preset task creation schemas: a compact summary with counts, and a full
 * schema that nests scope, commands, parameters, requirements, scenes, request shape and raw JSON.
 */
using System.Text.Json.Nodes;
using CalsaBex.Models;
using Volo.Abp.Application.Dtos;

namespace CalsaBex.Application.Services;

/// <summary>
/// Holds only counts of targets, commands and parameters, not the items themselves.
/// </summary>
public sealed record PresetTaskSchemaSummary(
    string Id,
    string GroupId,
    string SourceKind,
    string Version,
    string Title,
    string? Description,
    int TargetCount,
    int CommandCount,
    int ParameterCount);

/// <summary>
/// InputSchema and Example are mutable JsonObject nodes, even though the record itself is
/// immutable.
/// </summary>
public sealed record PresetTaskCreationSchema(
    string Id,
    string Version,
    string Locale,
    string Title,
    string? Description,
    PresetTaskSchemaScope Scope,
    PresetTaskSchemaCommands Commands,
    IReadOnlyList<PresetTaskSchemaParameter> Parameters,
    IReadOnlyList<PresetTaskRequirementDefinition> Requirements,
    PresetTaskSchemaScenes Scenes,
    PresetTaskSchemaRequest Request,
    JsonObject InputSchema,
    JsonObject Example);

/// <summary>
/// Pairs a default target type with the list of available targets.
/// </summary>
public sealed record PresetTaskSchemaScope(
    string DefaultTargetType,
    IReadOnlyList<PresetTaskSchemaTarget> Targets);
