/*
 * Serves the preset task catalog, requirement checks and task creation schemas to web callers by
 * reading a catalog snapshot and mapping its domain objects into DTOs. Each public method fetches
 * a fresh snapshot from the catalog provider. The catalog and schema methods also resolve a locale
 * from the Accept-Language value. Id-based calls use the snapshot's lookup and act only on an
 * active definition; otherwise they reply with the lookup's unavailable message and any plugin
 * diagnostics. Catalog items also get a hero id from an Orleans grain, and unexpected exceptions
 * are logged and rethrown as an ApiFailure carrying status 500.
 */
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using CalsaBex.Web.Controllers;

namespace CalsaBex.Application.Services;

/// <summary>
/// Application service that turns catalog snapshots into API DTOs. It holds no per-request state,
/// so one instance can serve concurrent calls; all mutable data comes from the snapshot fetched
/// inside each method.
/// </summary>
public sealed class PresetTaskAppService : IPresetTaskAppService
{
    /// <summary>
    /// Source of catalog snapshots. Every public method reads through it instead of caching, so
    /// callers see whatever the provider currently returns.
    /// </summary>
    private readonly IPresetTaskCatalogProvider _presetTaskCatalogProvider;
    private readonly IPresetTaskRequirementCheckService _presetTaskRequirementCheckService;
    private readonly ILogger<PresetTaskAppService> _logger;
    /// <summary>
    /// Used only to reach the hero scenario configuration grain when resolving a catalog item's
    /// server-decided hero.
    /// </summary>
    private readonly IGrainFactory _grainFactory;

    public PresetTaskAppService(
        IPresetTaskCatalogProvider presetTaskCatalogProvider,
        IPresetTaskRequirementCheckService presetTaskRequirementCheckService,
        ILogger<PresetTaskAppService> logger,
        IGrainFactory grainFactory)
    {
        _presetTaskCatalogProvider = presetTaskCatalogProvider;
        _presetTaskRequirementCheckService = presetTaskRequirementCheckService;
        _logger = logger;
        _grainFactory = grainFactory;
    }

    /// <summary>
    /// Builds the full catalog for a client. Active items are localized and given a hero id.
    /// Disabled items are copied as-is with their plugin diagnostics, so nothing in them is
    /// localized.
    /// </summary>
    public async Task<PresetTaskCatalogResponseDto> GetCatalogAsync(
        string? acceptLanguage,
        CancellationToken cancellationToken)
    {
        try
        {
            // One snapshot feeds both lists, so active and disabled items in the response always
            // come from the same catalog state.
            var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
            var locale = ResolveRequestedLocale(acceptLanguage);
            // Item mapping runs before the disabled list is projected. Any exception from either
            // part, including a failed grain call that escaped hero resolution, lands in the catch
            // below.
            return new PresetTaskCatalogResponseDto
            {
                Items = await MapItemsAsync(snapshot.Items, locale),
                DisabledItems = snapshot.DisabledItems
                    .Select(disabled => new PresetTaskCatalogDisabledItemDto
                    {
                        Id = disabled.Id,
                        GroupId = disabled.GroupId,
                        SourceKind = disabled.SourceKind,
                        Status = disabled.Status,
                        PluginRootPath = disabled.PluginRootPath,
                        Diagnostics = disabled.Diagnostics.Select(diagnostic => new PresetTaskPluginDiagnosticDto
                        {
                            Code = diagnostic.Code,
                            Message = diagnostic.Message,
                            Path = diagnostic.Path
                        }).ToList()
                    })
                    .ToList()
            };
        }
        catch (Exception exception)
        {
            // The cause is logged with its exception, but the caller gets only a generic message,
            // so internal details stay out of the response body.
            _logger.LogError(exception, "Failed to load preset task catalog.");
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                new { Error = "Failed to load preset task catalog" });
        }
    }

    /// <summary>
    /// Runs the requirement check service against an active preset definition and maps its result.
    /// Missing or blank ids give 400. An unknown or disabled preset also gives 400, with the
    /// lookup's diagnostics. Unexpected failures give 500.
    /// </summary>
    public async Task<PresetTaskRequirementCheckResponseDto> CheckRequirementsAsync(
        PresetTaskRequirementCheckRequestDto request,
        CancellationToken cancellationToken)
    {
        // Trimming first means "  abc  " is looked up as "abc". A null id becomes null here and is
        // rejected by the blank check, before any snapshot is read.
        var presetTaskId = request.PresetTaskId?.Trim();
        if (string.IsNullOrWhiteSpace(presetTaskId))
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new { Error = "PresetTaskId is required." });
        }

        // Declared outside the try so the final throw can still use the lookup after the try block
        // has exited without returning.
        PresetTaskCatalogLookupResult lookup;
        try
        {
            var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
            lookup = snapshot.Lookup(presetTaskId);

            // Only an active definition is checked. A disabled or unknown id falls through to the
            // unavailable response below.
            if (lookup.ActiveDefinition is not null)
            {
                var result = await _presetTaskRequirementCheckService.CheckAsync(
                    lookup.ActiveDefinition,
                    cancellationToken);
                return MapRequirementCheckResult(result);
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Failed to check preset task requirements for {PresetTaskId}.",
                presetTaskId);
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                new { Error = "Failed to check preset task requirements" });
        }

        // Reached only when the lookup found no active definition. It sits outside the try, so the
        // catch-all above cannot turn this 400 into a 500.
        throw ApiFailure.Create(
            StatusCodes.Status400BadRequest,
            BuildUnavailablePresetResponse(lookup));
    }

    /// <summary>
    /// Lists a summary of every active preset, ordered by id. Disabled definitions are not part of
    /// snapshot.Items, so they never appear here.
    /// </summary>
    public async Task<List<PresetTaskSchemaSummaryDto>> ListSchemasAsync(
        string? acceptLanguage,
        CancellationToken cancellationToken)
    {
        try
        {
            var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
            var requestedLocale = ResolveRequestedLocale(acceptLanguage);
            // Ordinal ordering compares by character code, so uppercase ids sort before lowercase
            // ones. For example, "Zeta" comes before "alpha", whatever the request culture is.
            return snapshot.Items
                .OrderBy(item => item.Id, StringComparer.Ordinal)
                .Select(item => MapSchemaSummary(PresetTaskCreationSchemaBuilder.BuildSummary(item, requestedLocale)))
                .ToList();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to load preset task schemas.");
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                new PresetTaskErrorResponseDto
                {
                    Error = "Failed to load preset task schemas"
                });
        }
    }

    /// <summary>
    /// Returns the localized creation schema of one active preset. It mirrors
    /// CheckRequirementsAsync, except that an unavailable preset is reported as 404 rather than
    /// 400.
    /// </summary>
    public async Task<PresetTaskCreationSchemaDto> GetSchemaAsync(
        string presetTaskId,
        string? acceptLanguage,
        CancellationToken cancellationToken)
    {
        // "  abc  " becomes "abc". A whitespace-only id becomes empty and is rejected before the
        // catalog is touched.
        var normalizedPresetTaskId = presetTaskId.Trim();
        if (string.IsNullOrWhiteSpace(normalizedPresetTaskId))
        {
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                new PresetTaskErrorResponseDto
                {
                    Error = "PresetTaskId is required."
                });
        }

        PresetTaskCatalogLookupResult lookup;
        try
        {
            var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
            lookup = snapshot.Lookup(normalizedPresetTaskId);

            if (lookup.ActiveDefinition is not null)
            {
                // The locale is resolved only once the definition is known to be active, so an
                // unknown id never parses the header.
                var schema = PresetTaskCreationSchemaBuilder.Build(
                    lookup.ActiveDefinition,
                    ResolveRequestedLocale(acceptLanguage));
                return MapCreationSchema(schema);
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Failed to build preset task schema for {PresetTaskId}.",
                normalizedPresetTaskId);
            throw ApiFailure.Create(
                StatusCodes.Status500InternalServerError,
                new PresetTaskErrorResponseDto
                {
                    Error = "Failed to build preset task schema"
                });
        }

        // Like the requirement check, this throw sits outside the try so the 404 is not rewritten
        // as a 500.
        throw ApiFailure.Create(
            StatusCodes.Status404NotFound,
            BuildUnavailablePresetResponse(lookup));
    }

    /// <summary>
    /// Maps items one at a time and awaits the hero lookup for each before moving on. The output
    /// keeps the snapshot's order, and the number of grain round trips grows with the number of
    /// items.
    /// </summary>
    private async Task<List<PresetTaskCatalogItemDto>> MapItemsAsync(
        IEnumerable<PresetTaskDefinition> items,
        string locale)
    {
        var mapped = new List<PresetTaskCatalogItemDto>();

        foreach (var item in items)
        {
            var dto = MapItem(item, locale);
            // This call catches its own exceptions and returns null, so one item's failed hero
            // lookup leaves that item without a hero instead of failing the whole catalog.
            dto.ServerDecidedHeroId = await ResolveServerDecidedHeroIdAsync(item);
            mapped.Add(dto);
        }

        return mapped;
    }

    /// <summary>
    /// 解析预置任务（脚本）默认带上的英雄形象。
    /// 形象来自脚本对应的英雄场景配置；未配置时回退到特别应急小队成员，失败时返回 null。
    /// </summary>
    private async Task<string?> ResolveServerDecidedHeroIdAsync(PresetTaskDefinition item)
    {
        try
        {
            // The same grain reference serves both the scenario lookup and the fallback team
            // lookup below.
            var heroScenarioGrain = _grainFactory.GetHeroScenarioConfigurationGrain();
            var configuredScenario = await heroScenarioGrain.GetScenarioAsync(item.ScriptKey);
            // The fallback is passed as a delegate, so the special emergency team is fetched only
            // if the picker invokes it. The scenario members may be null when no scenario is
            // configured for the item's script key.
            var pickedMember = await CalreroTaskScenarioHeroPicker.PickAsync(
                configuredScenario?.Members,
                async () => (await heroScenarioGrain.GetSpecialEmergencyTeamAsync()).Members,
                CalreroTaskHeroSelectionMode.First,
                null);
            return pickedMember?.HeroId;
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception,
                "Failed to resolve the server-decided hero of preset task {PresetTaskId}.",
                item.Id);
            // Swallowing the error here is what keeps catalog loading working when the grain is
            // unreachable.
            return null;
        }
    }

    /// <summary>
    /// 解析请求语言。优先使用 Accept-Language，回退到服务端当前 UI 文化。
    /// </summary>
    private static string ResolveRequestedLocale(string? acceptLanguage)
    {
        var firstLanguage = acceptLanguage
            ?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault();
        // Only the first comma-separated entry is used, with its whitespace trimmed, and quality
        // weights are neither parsed nor stripped. For example, "fr-CH, fr;q=0.9" gives "fr-CH",
        // and "de;q=0.5,en" gives "de;q=0.5". A null header, or one made only of commas, leaves
        // firstLanguage null and falls through.
        if (!string.IsNullOrWhiteSpace(firstLanguage))
        {
            return firstLanguage;
        }

        // The fallback depends on the UI culture of the thread handling the request.
        return CultureInfo.CurrentUICulture.Name;
    }

    /// <summary>
    /// Projects one definition into its catalog DTO. Every user-facing text goes through
    /// item.ResolveText with the locale and a second value. For Title, Description, DefaultTitle,
    /// SubmitLabel and SubmittingLabel, the panel text is paired with the item's own property. A
    /// field label is paired with its id, a group title with its id, and a command description with
    /// its label. Options, hints and placeholders are paired with an empty string. A null Hint or
    /// Placeholder stays null and is never resolved.
    /// </summary>
    private static PresetTaskCatalogItemDto MapItem(PresetTaskDefinition item, string locale)
    {
        // Component prop texts are resolved only when their key is non-blank; a blank key gives
        // null. A null CommandCatalog or Scene stays null, and null binding aliases become an
        // empty list. PromptStrategy.Type is "variants" when the package uses variants, otherwise
        // "legacy-locales". The case-insensitive dictionaries throw ArgumentException on keys
        // differing only in case. Scene TitleByLocale and SummaryByLocale hold one entry per
        // supported locale whose text resolves non-blank. For example, locales ["en", "zh-CN"]
        // with a blank zh-CN title give an entry only for "en".
        return new PresetTaskCatalogItemDto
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
                            EmptyText = string.IsNullOrWhiteSpace(field.ComponentProps.EmptyTextKey)
                                ? null
                                : item.ResolveText(locale, PresetTaskTextValue.FromKey(field.ComponentProps.EmptyTextKey), string.Empty),
                            AllowOutputSelection = field.ComponentProps.AllowOutputSelection,
                            RequireOutputSelection = field.ComponentProps.RequireOutputSelection,
                            EmptyTitle = string.IsNullOrWhiteSpace(field.ComponentProps.EmptyTitleKey)
                                ? null
                                : item.ResolveText(locale, PresetTaskTextValue.FromKey(field.ComponentProps.EmptyTitleKey), string.Empty),
                            EmptyDescription = string.IsNullOrWhiteSpace(field.ComponentProps.EmptyDescriptionKey)
                                ? null
                                : item.ResolveText(locale, PresetTaskTextValue.FromKey(field.ComponentProps.EmptyDescriptionKey), string.Empty),
                            RequiredMessage = string.IsNullOrWhiteSpace(field.ComponentProps.RequiredMessageKey)
                                ? null
                                : item.ResolveText(locale, PresetTaskTextValue.FromKey(field.ComponentProps.RequiredMessageKey), string.Empty),
                            Options = field.ComponentProps.Options
                                .Select(option => new PresetTaskFieldOptionDto
                                {
                                    Value = option.Value,
                                    Label = item.ResolveText(locale, option.Label, string.Empty)
                                })
                                .ToList()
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
                    Groups = item.CommandCatalog.Groups.Select(group => new PresetTaskCommandGroupDto
                    {
                        Id = group.Id,
                        Title = item.ResolveText(locale, group.Title, group.Id)
                    }).ToList(),
                    Commands = item.CommandCatalog.Commands.Select(command => new PresetTaskCommandDto
                    {
                        Id = command.Id,
                        GroupId = command.GroupId,
                        Label = command.Label,
                        Description = item.ResolveText(locale, command.Description, command.Label),
                        Skill = command.Skill,
                        Url = item.ResolveCommandDocumentationUrl(locale, command),
                        DocsSlug = command.DocsSlug,
                        PreludeTemplate = command.PreludeTemplate
                    }).ToList()
                },
            TargetSelections = item.TargetSelections.Select(selection => new PresetTaskTargetSelectionDto
            {
                Id = selection.Id,
                Kind = selection.Kind,
                SelectionMode = selection.SelectionMode,
                AllowedAccessTypes = selection.AllowedAccessTypes.ToList(),
                Output = selection.Output,
                ScopeSource = selection.ScopeSource,
                Required = selection.Required
            }).ToList(),
            Requirements = item.Requirements.Select(requirement => new PresetTaskRequirementDto
            {
                Type = requirement.Type,
                Name = requirement.Name,
                Names = requirement.Names.ToList()
            }).ToList(),
            PromptStrategy = new PresetTaskPromptStrategySummaryDto
            {
                Type = item.PromptPackage.UsesVariants ? "variants" : "legacy-locales",
                DefaultLocale = item.PromptPackage.DefaultLocale,
                SupportedLocales = item.PromptPackage.SupportedLocales.ToList(),
                Selectors = item.PromptPackage.Selectors.ToList(),
                Variants = item.PromptPackage.Variants
                    .Select(variant => new PresetTaskPromptVariantSummaryDto
                    {
                        Id = variant.Id,
                        Match = variant.Match
                            .ToDictionary(entry => entry.Key, entry => entry.Value.ToList(), StringComparer.OrdinalIgnoreCase)
                    })
                    .ToList(),
                FallbackVariantId = item.PromptPackage.FallbackVariant?.Id
            },
            Execution = new PresetTaskExecutionDto
            {
                SchemaVersion = item.Execution.SchemaVersion,
                Strategy = item.Execution.Strategy,
                ExtensionPoint = item.Execution.ExtensionPoint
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
                    Required = binding.Required,
                    Producer = binding.Producer,
                    ValueType = binding.ValueType,
                    Transform = binding.Transform,
                    Aliases = binding.Aliases?.ToList() ?? new List<string>()
                })
                .ToList(),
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
                                .Select(candidate => new
                                {
                                    Locale = candidate,
                                    Title = item.ResolveSceneTitle(candidate, registration)
                                })
                                .Where(entry => !string.IsNullOrWhiteSpace(entry.Title))
                                .ToDictionary(entry => entry.Locale, entry => entry.Title!, StringComparer.OrdinalIgnoreCase),
                            SummaryByLocale = item.SupportedLocales
                                .Select(candidate => new
                                {
                                    Locale = candidate,
                                    Summary = item.ResolveSceneSummary(candidate, registration)
                                })
                                .Where(entry => !string.IsNullOrWhiteSpace(entry.Summary))
                                .ToDictionary(entry => entry.Locale, entry => entry.Summary!, StringComparer.OrdinalIgnoreCase),
                            BackgroundImageSlot = registration.BackgroundImageSlot
                        })
                        .ToList()
                }
        };
    }

    /// <summary>
    /// Copies the checker's outcome as-is. AllPassed is taken from the result rather than
    /// recomputed from the per-requirement Passed flags.
    /// </summary>
    private static PresetTaskRequirementCheckResponseDto MapRequirementCheckResult(
        PresetTaskRequirementCheckResult result)
    {
        return new PresetTaskRequirementCheckResponseDto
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
    }

    /// <summary>
    /// The counts are taken from the summary that PresetTaskCreationSchemaBuilder built, not
    /// counted again here.
    /// </summary>
    private static PresetTaskSchemaSummaryDto MapSchemaSummary(PresetTaskSchemaSummary summary)
    {
        return new PresetTaskSchemaSummaryDto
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
    }

    /// <summary>
    /// Texts in the schema were already localized when it was built, so unlike MapItem this copies
    /// titles, labels and URLs without calling ResolveText. Null Commands and Scenes stay null,
    /// while InputSchema and Example pass through unchanged.
    /// </summary>
    private static PresetTaskCreationSchemaDto MapCreationSchema(PresetTaskCreationSchema schema)
    {
        return new PresetTaskCreationSchemaDto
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
                    Registrations = schema.Scenes.Registrations
                        .Select(registration => new PresetTaskSchemaSceneRegistrationDto
                        {
                            SceneKey = registration.SceneKey,
                            Title = registration.Title,
                            Summary = registration.Summary,
                            BackgroundImageSlot = registration.BackgroundImageSlot
                        })
                        .ToList()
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
    }

    /// <summary>
    /// Used for both the 400 from the requirement check and the 404 from the schema lookup.
    /// Diagnostics are filled only when the lookup found a disabled definition; for an id that
    /// matches nothing, the list is null and only the message explains the failure.
    /// </summary>
    private static PresetTaskUnavailableResponseDto BuildUnavailablePresetResponse(
        PresetTaskCatalogLookupResult lookup)
    {
        return new PresetTaskUnavailableResponseDto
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
}
