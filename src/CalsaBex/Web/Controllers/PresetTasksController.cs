/*
 * Serves the preset task catalog over HTTP: the full catalog, per-preset requirement checks,
 * schema summaries and one preset's creation schema. Every action first fetches a catalog snapshot
 * from the injected provider on each request, then maps domain objects into response DTOs. Display
 * text is localized using the first Accept-Language entry, or the server's current UI culture when
 * that entry is blank. An unknown or disabled preset id produces an unavailable response that
 * carries the disabled definition's diagnostics. Any exception inside an action is logged and
 * turned into a 500 with a fixed message, so exception details never reach the client.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Every action below is routed under api/preset-tasks and declares JSON output, so these
/// attributes are the base for all of the paths that follow.
/// </summary>
[ApiController]
[Route("api/preset-tasks")]
[Produces("application/json")]
public sealed class PresetTasksController : ControllerBase
{
    /// <summary>
    /// Source of catalog snapshots; each action asks it afresh instead of caching a snapshot on the
    /// controller, so the controller carries no catalog state between requests.
    /// </summary>
    private readonly IPresetTaskCatalogProvider _presetTaskCatalogProvider;
    /// <summary>
    /// Runs the environment checks for one active preset definition; it is used only by
    /// CheckRequirementsAsync.
    /// </summary>
    private readonly IPresetTaskRequirementCheckService _presetTaskRequirementCheckService;
    /// <summary>
    /// Receives the exception and, where known, the preset id whenever an action falls into its
    /// catch block.
    /// </summary>
    private readonly ILogger<PresetTasksController> _logger;

    /// <summary>
    /// All three dependencies come from dependency injection and are stored without null checks, so
    /// a missing registration surfaces only when an action first uses it.
    /// </summary>
    public PresetTasksController(
        IPresetTaskCatalogProvider presetTaskCatalogProvider,
        IPresetTaskRequirementCheckService presetTaskRequirementCheckService,
        ILogger<PresetTasksController> logger)
    {
        // The assignments only store the injected instances; no work happens at construction time.
        _presetTaskCatalogProvider = presetTaskCatalogProvider;
        _presetTaskRequirementCheckService = presetTaskRequirementCheckService;
        _logger = logger;
    }

    /// <summary>
    /// Returns the whole catalog in two parts: active items, localized and fully expanded through
    /// MapItem, and disabled items with their diagnostics copied as they are.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(PresetTaskCatalogResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<PresetTaskCatalogResponseDto>> GetAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The snapshot is taken inside the try block, so a provider failure becomes the 500
            // response below instead of an unhandled exception.
            var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
            // The locale is resolved once per request and reused for every item, so all items in
            // one response share the same language.
            var requestedLocale = ResolveRequestedLocale();

            // Disabled items get no localization; their code, message and path diagnostics are
            // copied verbatim so a client can show why a preset was turned off.
            return Ok(new PresetTaskCatalogResponseDto
            {
                Items = snapshot.Items.Select(item => MapItem(item, requestedLocale)).ToList(),
                DisabledItems = snapshot.DisabledItems
                    .Select(disabled => new PresetTaskCatalogDisabledItemDto
                    {
                        Id = disabled.Id,
                        GroupId = disabled.GroupId,
                        SourceKind = disabled.SourceKind,
                        Status = disabled.Status,
                        PluginRootPath = disabled.PluginRootPath,
                        Diagnostics = disabled.Diagnostics
                            .Select(diagnostic => new PresetTaskPluginDiagnosticDto
                            {
                                Code = diagnostic.Code,
                                Message = diagnostic.Message,
                                Path = diagnostic.Path
                            })
                            .ToList()
                    })
                    .ToList()
            });
        }
        catch (Exception ex)
        {
            // The exception goes only to the log, and the client receives an anonymous object with
            // a generic error string.
            _logger.LogError(ex, "Failed to load preset task catalog.");
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to load preset task catalog" });
        }
    }

    /// <summary>
    /// Checks whether the environment meets one active preset's requirements. Blank ids and presets
    /// that are unknown or disabled both get a 400 here, unlike GetSchemaAsync, which answers 404
    /// for the latter.
    /// </summary>
    [HttpPost("check-requirements")]
    [ProducesResponseType(typeof(PresetTaskRequirementCheckResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<PresetTaskRequirementCheckResponseDto>> CheckRequirementsAsync(
        [FromBody] PresetTaskRequirementCheckRequestDto request,
        CancellationToken cancellationToken)
    {
        // The null-conditional Trim turns a missing id into null and strips padding, so "
        // my-preset " is looked up as "my-preset".
        var presetTaskId = request.PresetTaskId?.Trim();
        // Both null and a trimmed empty string fail here; for example, an id of "   " trims to ""
        // and is rejected.
        if (string.IsNullOrWhiteSpace(presetTaskId))
        {
            // This validation runs before the try block and before any catalog access, so a blank
            // id never touches the provider.
            return BadRequest(new { error = "PresetTaskId is required." });
        }

        try
        {
            // A fresh snapshot is fetched, so the lookup sees whatever the provider currently
            // reports and not a copy from an earlier request.
            var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
            // The lookup uses the trimmed id and returns either an active definition or, when
            // available, a disabled one with diagnostics.
            var lookup = snapshot.Lookup(presetTaskId);
            // A null active definition covers both an unknown id and a disabled preset;
            // BuildUnavailablePresetResponse tells the two apart.
            if (lookup.ActiveDefinition is null)
            {
                return BadRequest(BuildUnavailablePresetResponse(lookup));
            }

            // Only the active definition is passed to the check service; the controller never
            // checks requirements for a disabled preset.
            var result = await _presetTaskRequirementCheckService.CheckAsync(lookup.ActiveDefinition, cancellationToken);
            // The service result is mapped field by field, and its AllPassed flag is passed
            // through as-is rather than recomputed from the individual items.
            return Ok(MapRequirementCheckResult(result));
        }
        catch (Exception ex)
        {
            // The trimmed id is logged as a structured property, so failures can be filtered per
            // preset.
            _logger.LogError(ex, "Failed to check preset task requirements for {PresetTaskId}.", presetTaskId);
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to check preset task requirements" });
        }
    }

    /// <summary>
    /// Lists a compact summary for every active preset; disabled presets are left out because only
    /// snapshot.Items is read.
    /// </summary>
    [HttpGet("schemas")]
    [ProducesResponseType(typeof(List<PresetTaskSchemaSummaryDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(PresetTaskErrorResponseDto), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<List<PresetTaskSchemaSummaryDto>>> GetSchemasAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Each call reads a new snapshot, so the list reflects the provider's current state.
            var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
            // The locale chosen here is handed to the schema builder, which produces the localized
            // title and description in each summary.
            var requestedLocale = ResolveRequestedLocale();
            // The ordinal sort gives a stable, culture-independent order; for example, "B-task"
            // comes before "a-task" because uppercase code points are lower.
            var schemas = snapshot.Items
                .OrderBy(item => item.Id, StringComparer.Ordinal)
                .Select(item => MapSchemaSummary(PresetTaskCreationSchemaBuilder.BuildSummary(item, requestedLocale)))
                .ToList();
            // The array is returned directly with no wrapper object, and an empty catalog yields
            // an empty JSON array.
            return Ok(schemas);
        }
        catch (Exception ex)
        {
            // Unlike GetAsync, this failure path uses the typed error DTO, matching the declared
            // 500 response type.
            _logger.LogError(ex, "Failed to load preset task schemas.");
            return StatusCode(StatusCodes.Status500InternalServerError, new PresetTaskErrorResponseDto
            {
                Error = "Failed to load preset task schemas"
            });
        }
    }

    /// <summary>
    /// Builds the creation schema for one preset named by the route segment. An unknown or disabled
    /// preset answers 404 with the same unavailable payload that CheckRequirementsAsync returns as
    /// 400.
    /// </summary>
    [HttpGet("{presetTaskId}/schema")]
    [ProducesResponseType(typeof(PresetTaskCreationSchemaDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(PresetTaskErrorResponseDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(PresetTaskUnavailableResponseDto), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(PresetTaskErrorResponseDto), StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<PresetTaskCreationSchemaDto>> GetSchemaAsync(string presetTaskId, CancellationToken cancellationToken)
    {
        // Route values arrive URL-decoded, so a segment made only of encoded spaces trims to an
        // empty string and is rejected below.
        var normalizedPresetTaskId = presetTaskId.Trim();
        if (string.IsNullOrWhiteSpace(normalizedPresetTaskId))
        {
            // The typed error DTO is used here, matching the declared 400 response type for this
            // action.
            return BadRequest(new PresetTaskErrorResponseDto
            {
                Error = "PresetTaskId is required."
            });
        }

        try
        {
            // The snapshot is fetched inside the try block so that provider failures map to the
            // typed 500 response.
            var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
            // The same lookup as CheckRequirementsAsync is used, so both actions agree on which
            // ids count as active.
            var lookup = snapshot.Lookup(normalizedPresetTaskId);
            if (lookup.ActiveDefinition is null)
            {
                // A 404 is used here, while the requirement check answers 400 for the same
                // situation.
                return NotFound(BuildUnavailablePresetResponse(lookup));
            }

            // The builder receives the request locale and returns text that is already localized,
            // so MapCreationSchema only copies values.
            var schema = PresetTaskCreationSchemaBuilder.Build(lookup.ActiveDefinition, ResolveRequestedLocale());
            return Ok(MapCreationSchema(schema));
        }
        catch (Exception ex)
        {
            // The trimmed id is logged so a failing schema build can be traced to its preset.
            _logger.LogError(ex, "Failed to build preset task schema for {PresetTaskId}.", normalizedPresetTaskId);
            return StatusCode(StatusCodes.Status500InternalServerError, new PresetTaskErrorResponseDto
            {
                Error = "Failed to build preset task schema"
            });
        }
    }

    /// <summary>
    /// Picks the first Accept-Language entry in header order and ignores quality weights. For
    /// "fr-CA,fr;q=0.9,en;q=0.8" the result is "fr-CA". For "en;q=0.8,fr" the result is "en;q=0.8",
    /// exactly as written, because parameters are not stripped.
    /// </summary>
    private string ResolveRequestedLocale()
    {
        // Multiple header values are flattened, and empty segments are dropped and trimmed, so " ,
        // de-DE" yields "de-DE" as the first entry.
        var acceptLanguage = Request.Headers.AcceptLanguage
            .SelectMany(header => header?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? Array.Empty<string>())
            .FirstOrDefault();

        // With no header, or only blank entries, the server's current UI culture name is used
        // instead, so the result depends on the culture of the thread handling the request.
        return string.IsNullOrWhiteSpace(acceptLanguage)
            ? System.Globalization.CultureInfo.CurrentUICulture.Name
            : acceptLanguage;
    }

    /// <summary>
    /// Flattens one active definition into the catalog DTO and resolves all display text through
    /// item.ResolveText(locale, value, fallback). Panel text passes the panel value first and the
    /// item value as the fallback. Labels fall back to field, group or command ids. Optional text
    /// such as hints, placeholders and empty-state keys stays null when absent. A null Aliases list
    /// becomes empty. Scene titles and summaries are also resolved for every supported locale, and
    /// blank results are skipped. The per-locale and variant-match dictionaries ignore key case, so
    /// two locales like "en-US" and "en-us" throw, and GetAsync turns that into a 500.
    /// </summary>
    private static PresetTaskCatalogItemDto MapItem(PresetTaskDefinition item, string locale)
        => new()
        {
            Id = item.Id,
            GroupId = item.GroupId,
            SourceKind = item.SourceKind,
            Version = item.Version,
            Icon = item.Icon,
            DisplayName = item.DisplayName,
            Title = item.ResolveText(locale, item.Panel.Title, item.Title),
            Description = item.ResolveText(locale, item.Panel.Description, item.Description),
            DefaultTitle = item.ResolveText(locale, item.Panel.DefaultTitle, item.DefaultTitle),
            SubmitLabel = item.ResolveText(locale, item.Panel.SubmitLabel, item.SubmitLabel),
            SubmittingLabel = item.ResolveText(locale, item.Panel.SubmittingLabel, item.SubmittingLabel),
            DefaultTargetType = item.DefaultTargetType,
            AllowHeroOverride = item.AllowHeroOverride,
            SortOrder = item.SortOrder,
            SupportedLocales = item.SupportedLocales.ToList(),
            AgentRequirement = new PresetTaskAgentRequirementDto
            {
                Mode = item.AgentRequirement.Mode,
                Agents = item.AgentRequirement.Agents.ToList()
            },
            Compatibility = item.Compatibility
                .Select(mapping => new PresetTaskCompatibilityDto
                {
                    Legacy = mapping.Legacy,
                    Binding = mapping.Binding,
                    DiagnosticCode = mapping.DiagnosticCode
                })
                .ToList(),
            InputBindings = item.InputBindings
                .Select(binding => new PresetTaskInputBindingDto
                {
                    Input = binding.Input,
                    PromptParameter = binding.PromptParameter,
                    MetadataKey = binding.MetadataKey,
                    Aliases = binding.Aliases?.ToList() ?? new List<string>(),
                    Required = binding.Required,
                    Producer = binding.Producer,
                    ValueType = binding.ValueType,
                    Transform = binding.Transform
                })
                .ToList(),
            Sections = item.Panel.Sections
                .Select(section => new PresetTaskPanelSectionDto
                {
                    Id = section.Id,
                    Layout = section.Layout,
                    Fields = section.Fields.Select(field => new PresetTaskPanelFieldDto
                    {
                        Id = field.Id,
                        Renderer = field.Renderer,
                        InputType = field.InputType,
                        ValueType = field.ValueType,
                        Label = item.ResolveText(locale, field.Label, field.Id),
                        Hint = field.Hint is null ? null : item.ResolveText(locale, field.Hint, string.Empty),
                        Placeholder = field.Placeholder is null ? null : item.ResolveText(locale, field.Placeholder, string.Empty),
                        Required = field.Required,
                        Output = field.Output,
                        SelectionMode = field.SelectionMode,
                        ComponentProps = new PresetTaskFieldComponentPropsDto
                        {
                            TargetSelectionId = field.ComponentProps.TargetSelectionId,
                            EmptyText = string.IsNullOrWhiteSpace(field.ComponentProps.EmptyTextKey) ? null : item.ResolveText(locale, PresetTaskTextValue.FromKey(field.ComponentProps.EmptyTextKey), string.Empty),
                            AllowOutputSelection = field.ComponentProps.AllowOutputSelection,
                            RequireOutputSelection = field.ComponentProps.RequireOutputSelection,
                            EmptyTitle = string.IsNullOrWhiteSpace(field.ComponentProps.EmptyTitleKey) ? null : item.ResolveText(locale, PresetTaskTextValue.FromKey(field.ComponentProps.EmptyTitleKey), string.Empty),
                            EmptyDescription = string.IsNullOrWhiteSpace(field.ComponentProps.EmptyDescriptionKey) ? null : item.ResolveText(locale, PresetTaskTextValue.FromKey(field.ComponentProps.EmptyDescriptionKey), string.Empty),
                            RequiredMessage = string.IsNullOrWhiteSpace(field.ComponentProps.RequiredMessageKey) ? null : item.ResolveText(locale, PresetTaskTextValue.FromKey(field.ComponentProps.RequiredMessageKey), string.Empty),
                            Options = field.ComponentProps.Options.Select(option => new PresetTaskFieldOptionDto
                            {
                                Value = option.Value,
                                Label = item.ResolveText(locale, option.Label, string.Empty)
                            }).ToList()
                        }
                    }).ToList()
                })
                .ToList(),
            CommandCatalog = item.CommandCatalog is null
                ? null
                : new PresetTaskCommandCatalogDto
                {
                    ParameterId = item.CommandCatalog.ParameterId,
                    SelectionMode = item.CommandCatalog.SelectionMode,
                    Groups = item.CommandCatalog.Groups
                        .Select(group => new PresetTaskCommandGroupDto
                        {
                            Id = group.Id,
                            Title = item.ResolveText(locale, group.Title, group.Id)
                        })
                        .ToList(),
                    Commands = item.CommandCatalog.Commands
                        .Select(command => new PresetTaskCommandDto
                        {
                            Id = command.Id,
                            GroupId = command.GroupId,
                            Label = command.Label,
                            Description = item.ResolveText(locale, command.Description, command.Label),
                            Skill = command.Skill,
                            Url = item.ResolveCommandDocumentationUrl(locale, command),
                            DocsSlug = command.DocsSlug,
                            PreludeTemplate = command.PreludeTemplate
                        })
                        .ToList()
                },
            TargetSelections = item.TargetSelections
                .Select(selection => new PresetTaskTargetSelectionDto
                {
                    Id = selection.Id,
                    Kind = selection.Kind,
                    SelectionMode = selection.SelectionMode,
                    AllowedAccessTypes = selection.AllowedAccessTypes.ToList(),
                    Output = selection.Output,
                    ScopeSource = selection.ScopeSource,
                    Required = selection.Required
                })
                .ToList(),
            Requirements = item.Requirements
                .Select(requirement => new PresetTaskRequirementDto
                {
                    Type = requirement.Type,
                    Name = requirement.Name,
                    Names = requirement.Names.ToList()
                })
                .ToList(),
            PromptStrategy = new PresetTaskPromptStrategySummaryDto
            {
                Type = item.PromptPackage.UsesVariants ? "variants" : "legacy-locales",
                DefaultLocale = item.PromptPackage.DefaultLocale,
                SupportedLocales = item.PromptPackage.SupportedLocales.ToList(),
                Selectors = item.PromptPackage.Selectors.ToList(),
                Variants = item.PromptPackage.Variants.Select(variant => new PresetTaskPromptVariantSummaryDto
                {
                    Id = variant.Id,
                    Match = variant.Match.ToDictionary(entry => entry.Key, entry => entry.Value.ToList(), StringComparer.OrdinalIgnoreCase)
                }).ToList(),
                FallbackVariantId = item.PromptPackage.FallbackVariant?.Id
            },
            Execution = new PresetTaskExecutionDto
            {
                SchemaVersion = item.Execution.SchemaVersion,
                Strategy = item.Execution.Strategy,
                ExtensionPoint = item.Execution.ExtensionPoint
            },
            Scene = item.Scene is null
                ? null
                : new PresetTaskSceneDto
                {
                    Provider = item.Scene.Provider,
                    DefaultSceneKey = item.Scene.DefaultSceneKey,
                    Registrations = item.Scene.Registrations
                        .Select(registration => new PresetTaskSceneRegistrationDto
                        {
                            SceneKey = registration.SceneKey,
                            Title = item.ResolveSceneTitle(locale, registration),
                            Summary = item.ResolveSceneSummary(locale, registration),
                            TitleByLocale = item.SupportedLocales
                                .Select(candidate => (Locale: candidate, Text: item.ResolveSceneTitle(candidate, registration)))
                                .Where(entry => !string.IsNullOrWhiteSpace(entry.Text))
                                .ToDictionary(entry => entry.Locale, entry => entry.Text, StringComparer.OrdinalIgnoreCase),
                            SummaryByLocale = item.SupportedLocales
                                .Select(candidate => (Locale: candidate, Text: item.ResolveSceneSummary(candidate, registration)))
                                .Where(entry => !string.IsNullOrWhiteSpace(entry.Text))
                                .ToDictionary(entry => entry.Locale, entry => entry.Text, StringComparer.OrdinalIgnoreCase),
                            BackgroundImageSlot = registration.BackgroundImageSlot
                        })
                        .ToList()
                }
        };

    /// <summary>
    /// Copies the check result into its DTO, including each requirement's diagnostics. An empty
    /// requirement list maps to an empty list, and the overall flag comes from the result
    /// unchanged.
    /// </summary>
    private static PresetTaskRequirementCheckResponseDto MapRequirementCheckResult(PresetTaskRequirementCheckResult result)
        => new()
        {
            PresetTaskId = result.PresetTaskId,
            AllPassed = result.AllPassed,
            Requirements = result.Requirements.Select(requirement => new PresetTaskRequirementCheckItemDto
            {
                Type = requirement.Type,
                Name = requirement.Name,
                Passed = requirement.Passed,
                Message = requirement.Message,
                Diagnostics = requirement.Diagnostics.Select(diagnostic => new PresetTaskRequirementCheckDiagnosticDto
                {
                    Code = diagnostic.Code,
                    Message = diagnostic.Message
                }).ToList()
            }).ToList()
        };

    /// <summary>
    /// A straight copy: target, command and parameter counts are taken from the summary the builder
    /// computed, not counted again here.
    /// </summary>
    private static PresetTaskSchemaSummaryDto MapSchemaSummary(PresetTaskSchemaSummary summary)
        => new()
        {
            Id = summary.Id,
            GroupId = summary.GroupId,
            SourceKind = summary.SourceKind,
            Version = summary.Version,
            Title = summary.Title,
            Description = summary.Description,
            TargetCount = summary.TargetCount,
            CommandCount = summary.CommandCount,
            ParameterCount = summary.ParameterCount
        };

    /// <summary>
    /// Copies a schema the builder has already localized, so no ResolveText calls appear here. Null
    /// Commands and Scenes stay null in the output. InputSchema and Example are passed through as
    /// the same objects without conversion. The request descriptor tells a client which method,
    /// path and fields to use when creating a task from this preset.
    /// </summary>
    private static PresetTaskCreationSchemaDto MapCreationSchema(PresetTaskCreationSchema schema)
        => new()
        {
            Id = schema.Id,
            Version = schema.Version,
            Locale = schema.Locale,
            Title = schema.Title,
            Description = schema.Description,
            Scope = new PresetTaskSchemaScopeDto
            {
                DefaultTargetType = schema.Scope.DefaultTargetType,
                Targets = schema.Scope.Targets.Select(target => new PresetTaskSchemaTargetDto
                {
                    Id = target.Id,
                    Kind = target.Kind,
                    SelectionMode = target.SelectionMode,
                    Required = target.Required,
                    AllowedAccessTypes = target.AllowedAccessTypes.ToList(),
                    ScopeSource = target.ScopeSource,
                    RequestKey = target.RequestKey,
                    ScopeRequestKey = target.ScopeRequestKey
                }).ToList()
            },
            Commands = schema.Commands is null
                ? null
                : new PresetTaskSchemaCommandsDto
                {
                    ParameterId = schema.Commands.ParameterId,
                    SelectionMode = schema.Commands.SelectionMode,
                    Groups = schema.Commands.Groups.Select(group => new PresetTaskCommandGroupDto
                    {
                        Id = group.Id,
                        Title = group.Title
                    }).ToList(),
                    Commands = schema.Commands.Commands.Select(command => new PresetTaskSchemaCommandDto
                    {
                        Id = command.Id,
                        GroupId = command.GroupId,
                        Label = command.Label,
                        Description = command.Description,
                        Url = command.Url
                    }).ToList()
                },
            Parameters = schema.Parameters.Select(parameter => new PresetTaskSchemaParameterDto
            {
                Key = parameter.Key,
                Origin = parameter.Origin,
                Producer = parameter.Producer,
                ValueType = parameter.ValueType,
                Required = parameter.Required,
                Label = parameter.Label,
                Hint = parameter.Hint,
                Options = parameter.Options.Select(option => new PresetTaskFieldOptionDto
                {
                    Value = option.Value,
                    Label = option.Label
                }).ToList(),
                Aliases = parameter.Aliases.Select(alias => new PresetTaskSchemaAliasDto
                {
                    Key = alias.Key,
                    Deprecated = alias.Deprecated
                }).ToList()
            }).ToList(),
            Requirements = schema.Requirements.Select(requirement => new PresetTaskRequirementDto
            {
                Type = requirement.Type,
                Name = requirement.Name,
                Names = requirement.Names.ToList()
            }).ToList(),
            Scenes = schema.Scenes is null
                ? null
                : new PresetTaskSchemaScenesDto
                {
                    Provider = schema.Scenes.Provider,
                    DefaultSceneKey = schema.Scenes.DefaultSceneKey,
                    Registrations = schema.Scenes.Registrations.Select(registration => new PresetTaskSchemaSceneRegistrationDto
                    {
                        SceneKey = registration.SceneKey,
                        Title = registration.Title,
                        Summary = registration.Summary,
                        BackgroundImageSlot = registration.BackgroundImageSlot
                    }).ToList()
                },
            Request = new PresetTaskSchemaRequestDto
            {
                Method = schema.Request.Method,
                Path = schema.Request.Path,
                PresetTaskIdField = schema.Request.PresetTaskIdField,
                LocaleField = schema.Request.LocaleField,
                RequiredFields = schema.Request.RequiredFields.ToList()
            },
            InputSchema = schema.InputSchema,
            Example = schema.Example
        };

    /// <summary>
    /// Shared by the 400 and 404 paths. The message comes from the lookup itself. Diagnostics is
    /// null when the id matched nothing, because there is then no disabled definition, and becomes
    /// a list of code, message and path entries when the preset exists but is disabled.
    /// </summary>
    private static PresetTaskUnavailableResponseDto BuildUnavailablePresetResponse(PresetTaskCatalogLookupResult lookup)
        => new()
        {
            Error = lookup.BuildUnavailableMessage(),
            Diagnostics = lookup.DisabledDefinition?.Diagnostics
                .Select(diagnostic => new PresetTaskPluginDiagnosticDto
                {
                    Code = diagnostic.Code,
                    Message = diagnostic.Message,
                    Path = diagnostic.Path
                })
                .ToList()
        };
}
