using System.Text.Json.Nodes;
using CalsaBex.Models;
using Volo.Abp.Application.Dtos;

namespace CalsaBex.Application.Services;

/// <summary>
/// Counts are stored so listings need not load the full creation schema.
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
/// Records holding lists or JsonObject compare those members by reference, so two schemas built
/// separately with equal contents are not equal.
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

public sealed record PresetTaskSchemaScope(
    string DefaultTargetType,
    IReadOnlyList<PresetTaskSchemaTarget> Targets);

/// <summary>
/// Written out with explicit init properties instead of positional syntax, but it keeps the same
/// value equality and with-expression behaviour as a positional record.
/// </summary>
public sealed record PresetTaskSchemaTarget
{
    public PresetTaskSchemaTarget(
        string Type,
        string Label,
        string? Description,
        string? DefaultRef,
        bool DefaultCleanSlate,
        string? RootPickerCode)
    {
        this.Type = Type;
        this.Label = Label;
        this.Description = Description;
        this.DefaultRef = DefaultRef;
        this.DefaultCleanSlate = DefaultCleanSlate;
        this.RootPickerCode = RootPickerCode;
    }

    public string Type { get; init; }

    public string Label { get; init; }

    public string? Description { get; init; }

    public string? DefaultRef { get; init; }

    public bool DefaultCleanSlate { get; init; }

    public string? RootPickerCode { get; init; }
}

/// <summary>
/// Each default is expected to appear in its matching list; ModelDefault may be null where no model
/// is preselected.
/// </summary>
public sealed record PresetTaskSchemaCommands(
    IReadOnlyList<string> Provider,
    string ProviderDefault,
    IReadOnlyList<string> Model,
    string? ModelDefault,
    IReadOnlyList<string> Execution,
    string ExecutionDefault);

/// <summary>
/// Parameter definition for a preset task; SourceFlag names the flag read from input and OutputFlag
/// the flag written out, with each separator chosen independently.
/// </summary>
public sealed record PresetTaskSchemaParameter
{
    public PresetTaskSchemaParameter(
        string Name,
        string Label,
        string? Description,
        bool Required,
        string? Placeholder,
        string? DefaultValue,
        string SourceFlag,
        string OutputFlag,
        bool UseEqualsSeparator,
        IReadOnlyList<string>? ResolverFlags,
        bool UseEqualsSeparatorForResolvers)
    {
        this.Name = Name;
        this.Label = Label;
        this.Description = Description;
        this.Required = Required;
        this.Placeholder = Placeholder;
        this.DefaultValue = DefaultValue;
        this.SourceFlag = SourceFlag;
        this.OutputFlag = OutputFlag;
        this.UseEqualsSeparator = UseEqualsSeparator;
        this.ResolverFlags = ResolverFlags;
        this.UseEqualsSeparatorForResolvers = UseEqualsSeparatorForResolvers;
    }

    public string Name { get; init; }

    public string Label { get; init; }

    public string? Description { get; init; }

    public bool Required { get; init; }

    public string? Placeholder { get; init; }

    public string? DefaultValue { get; init; }

    public string SourceFlag { get; init; }

    public string OutputFlag { get; init; }

    /// <summary>
    /// When true the output flag and value form one token joined by '=', otherwise two separate
    /// tokens.
    /// </summary>
    public bool UseEqualsSeparator { get; init; }

    /// <summary>
    /// Null is allowed and differs from an empty list only to callers that check for null; records
    /// compare this list by reference, not by contents.
    /// </summary>
    public IReadOnlyList<string>? ResolverFlags { get; init; }

    public bool UseEqualsSeparatorForResolvers { get; init; }
}

public sealed record PresetTaskSchemaScenes(
    IReadOnlyList<PresetTaskRequirementSchemaScene> Requirement,
    IReadOnlyList<PresetTaskAnalysisResultSchemaScene> AnalysisResult);

public sealed record PresetTaskSchemaRequest(string Endpoint);
