/*
 * Turns a preset task definition into a localized description of how to create a session from it.
 * BuildSummary gives a short summary with counts. Build gives the full creation schema: targets,
 * command catalog, parameters, scenes, the session request route, a draft 2020-12 JSON Schema for
 * the preset input, and an example request. Bindings are sorted by shared filters: parameter
 * bindings drop the scene key binding, input bindings also drop any binding with a Producer, and
 * derived bindings are those with a Producer. ResolveValueType picks one value type per binding,
 * and the parameter list, value schema and example placeholder all branch on that same result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace CalsaBex.Application.Services;

/// <summary>
/// Holds no state: every member is static and reads only the definition passed in and the constants
/// below.
/// </summary>
public static class PresetTaskCreationSchemaBuilder
{
    /// <summary>
    /// Written as the "$schema" value at the top of the input schema.
    /// </summary>
    private const string JsonSchemaDialect = "https://json-schema.org/draft/2020-12/schema";
    private const string SceneKeyInput = "sceneKey";
    private const string RepositoriesKind = "repositories";
    private const string OwnerProjectScopeSource = "owner-project-repositories";
    /// <summary>
    /// Compared against the catalog's selection mode, and also reused in ResolveValueType as a
    /// field ValueType token.
    /// </summary>
    private const string SingleSelectionMode = "single";
    /// <summary>
    /// Compared without regard to case against a field's InputType when deciding whether a binding
    /// is a file input.
    /// </summary>
    private const string HaginputInputType = "haginput";
    private const string MultilineTextRenderer = "multiline-text";
    private const string UrlListTransform = "url-list";
    private const string SessionCreateMethod = "POST";
    private const string SessionCreatePath = "/api/Sessions/hagitask";
    private const string PresetTaskIdField = "presetTaskId";
    private const string PresetTaskLocaleField = "presetTaskLocale";
    /// <summary>
    /// This and the next three placeholders appear only in the example request built by
    /// BuildExample.
    /// </summary>
    private const string PlaceholderProjectId = "00000000-0000-0000-0000-000000000000";
    private const string PlaceholderRepositoryPath = "<repository-path>";
    private const string PlaceholderVaultId = "<output-vault-id>";
    private const string PlaceholderUrl = "https://example.com/repository";
    /// <summary>
    /// Value type tokens returned by ResolveValueType. BuildValueSchema maps the url-list token to
    /// a plain string schema, and ScalarOrArrayValueType is the loose fallback.
    /// </summary>
    private const string CommandValueType = "command";
    private const string BooleanValueType = "boolean";
    private const string StringListValueType = "string-list";
    private const string StringValueType = "string";
    private const string UrlListValueType = "url-list";
    private const string ScalarOrArrayValueType = "value";

    /// <summary>
    /// The command count is 0 when there is no catalog. The parameter count covers input and
    /// derived bindings but leaves out the scene key binding, so it matches the parameter list that
    /// Build produces.
    /// </summary>
    public static PresetTaskSchemaSummary BuildSummary(PresetTaskDefinition definition, string locale)
    {
        return new PresetTaskSchemaSummary(
            definition.Id,
            definition.GroupId,
            definition.SourceKind,
            definition.Version,
            definition.ResolveText(locale, definition.Panel.Title, definition.Title),
            definition.ResolveText(locale, definition.Panel.Description, definition.Description),
            definition.TargetSelections.Count,
            definition.CommandCatalog?.Commands.Count ?? 0,
            GetParameterBindings(definition).Count());
    }

    public static PresetTaskCreationSchema Build(PresetTaskDefinition definition, string locale)
    {
        // The resolved bundle's locale can differ from the requested one. It fills the schema's
        // locale and the example's presetTaskLocale, while text lookups below still receive the
        // locale as requested.
        var resolvedLocale = definition.ResolveLocaleBundle(locale).Locale;
        // Scenes are built before the constructor call because BuildExample reuses their
        // DefaultSceneKey.
        var scenes = BuildScenes(definition, locale);
        return new PresetTaskCreationSchema(
            definition.Id,
            definition.Version,
            resolvedLocale,
            definition.ResolveText(locale, definition.Panel.Title, definition.Title),
            definition.ResolveText(locale, definition.Panel.Description, definition.Description),
            new PresetTaskSchemaScope(definition.DefaultTargetType, definition.TargetSelections.Select(BuildTarget).ToList()),
            BuildCommands(definition, locale),
            GetParameterBindings(definition).Select(binding => BuildParameter(definition, binding, locale)).ToList(),
            definition.Requirements,
            scenes,
            new PresetTaskSchemaRequest(SessionCreateMethod, SessionCreatePath, PresetTaskIdField, PresetTaskLocaleField, RequiredRequestFields(definition)),
            BuildInputSchema(definition),
            BuildExample(definition, resolvedLocale, scenes));
    }

    /// <summary>
    /// Every target gets a path under presetTaskInput.targets. Only repositories-kind selections
    /// also get a targetScopes path; other kinds get null there.
    /// </summary>
    private static PresetTaskSchemaTarget BuildTarget(PresetTaskTargetSelectionDefinition selection)
    {
        var isRepository = IsRepositories(selection);
        return new PresetTaskSchemaTarget(
            selection.Id,
            selection.Kind,
            selection.SelectionMode,
            selection.Required,
            selection.AllowedAccessTypes.ToList(),
            selection.ScopeSource,
            $"presetTaskInput.targets.{selection.Id}",
            isRepository ? $"presetTaskInput.targetScopes.{selection.Id}" : null);
    }

    /// <summary>
    /// Returns null when the definition has no command catalog. Group titles fall back to the group
    /// id, and command descriptions fall back to the command label.
    /// </summary>
    private static PresetTaskSchemaCommands? BuildCommands(PresetTaskDefinition definition, string locale)
    {
        var catalog = definition.CommandCatalog;
        if (catalog is null)
        {
            return null;
        }

        return new PresetTaskSchemaCommands(
            catalog.ParameterId,
            catalog.SelectionMode,
            catalog.Groups.Select(group => new PresetTaskSchemaCommandGroup(group.Id, definition.ResolveText(locale, group.Title, group.Id))).ToList(),
            catalog.Commands.Select(command => new PresetTaskSchemaCommand(
                command.Id,
                command.GroupId,
                command.Label,
                definition.ResolveText(locale, command.Description, command.Label),
                definition.ResolveCommandDocumentationUrl(locale, command))).ToList());
    }

    /// <summary>
    /// For the command type, options list every catalog command by id and label. The `!` holds
    /// because ResolveValueType returns that type only when a catalog exists. For other types,
    /// options come from the matching panel field with labels resolved against "", and the list is
    /// empty when no field matches.
    /// </summary>
    private static PresetTaskSchemaParameter BuildParameter(PresetTaskDefinition definition, PresetTaskInputBindingDefinition binding, string locale)
    {
        var field = FindField(definition, binding.Input);
        var valueType = ResolveValueType(definition, binding, field);
        var options = valueType == CommandValueType
            ? definition.CommandCatalog!.Commands.Select(command => new PresetTaskParameterOption(command.Id, command.Label)).ToList()
            : field?.ComponentProps.Options.Select(option => new PresetTaskParameterOption(option.Value, definition.ResolveText(locale, option.Label, ""))).ToList()
                ?? [];

        // Bindings with a Producer are reported as "derived" and all others as "input". The label
        // falls back to the binding's input name when the field or its label is missing.
        return new PresetTaskSchemaParameter(
            binding.Input,
            binding.Producer is null ? "input" : "derived",
            binding.Producer,
            valueType,
            binding.Required,
            field?.Label is null ? binding.Input : definition.ResolveText(locale, field.Label, binding.Input),
            field?.Hint is null ? null : definition.ResolveText(locale, field.Hint, ""),
            options,
            (binding.Aliases ?? []).Select(alias => new PresetTaskSchemaAlias(alias, true)).ToList());
    }

    /// <summary>
    /// Returns null when the definition has no scene. Otherwise each registration keeps its key and
    /// image slot and gets a localized title and summary.
    /// </summary>
    private static PresetTaskSchemaScenes? BuildScenes(PresetTaskDefinition definition, string locale)
    {
        var sceneDefinition = definition.Scene;
        if (sceneDefinition is null)
        {
            return null;
        }

        return new PresetTaskSchemaScenes(
            sceneDefinition.Provider,
            sceneDefinition.DefaultSceneKey,
            sceneDefinition.Registrations.Select(registration => new PresetTaskSchemaSceneRegistration(
                registration.SceneKey,
                definition.ResolveSceneTitle(locale, registration),
                definition.ResolveSceneSummary(locale, registration),
                registration.BackgroundImageSlot)).ToList());
    }

    /// <summary>
    /// Builds the top-level schema. It always has the inputs, derived, targets, targetScopes and
    /// fileInputs sections, adds scene only when the definition has one, and rejects unknown
    /// top-level keys.
    /// </summary>
    private static JsonObject BuildInputSchema(PresetTaskDefinition definition)
    {
        var inputBindings = GetInputBindings(definition).ToList();
        // Derived bindings are all bindings with a Producer. Unlike GetInputBindings, this filter
        // does not exclude the scene key binding.
        var derivedBindings = definition.InputBindings.Where(binding => binding.Producer is not null).ToList();
        var sections = new JsonObject
        {
            ["inputs"] = BuildInputsSection(definition, inputBindings),
            ["derived"] = BuildDerivedSection(derivedBindings),
            ["targets"] = BuildTargetsSection(definition),
            ["targetScopes"] = BuildTargetScopesSection(definition),
            ["fileInputs"] = BuildFileInputsSection(definition, inputBindings)
        };
        if (definition.Scene is not null)
        {
            sections["scene"] = BuildSceneSection(definition.Scene);
        }

        // A section is required only when something in it is required. targetScopes, fileInputs
        // and scene are never listed here.
        var required = new JsonArray();
        if (inputBindings.Any(binding => binding.Required))
        {
            required.Add("inputs");
        }

        if (derivedBindings.Any(binding => binding.Required))
        {
            required.Add("derived");
        }

        // targets becomes required only for a required repositories selection whose scope does not
        // come from the owner project.
        if (definition.TargetSelections.Any(IsRequiredRepositorySelection))
        {
            required.Add("targets");
        }

        var schema = new JsonObject
        {
            ["$schema"] = JsonSchemaDialect,
            ["type"] = "object",
            ["properties"] = sections,
            ["additionalProperties"] = false
        };
        // The "required" key is left out entirely rather than written as an empty array.
        if (required.Count > 0)
        {
            schema["required"] = required;
        }

        return schema;
    }

    /// <summary>
    /// Each binding's schema is keyed by its input name. Each alias gets the same schema marked
    /// deprecated, but aliases never enter the required list.
    /// </summary>
    private static JsonObject BuildInputsSection(
        PresetTaskDefinition definition,
        IReadOnlyList<PresetTaskInputBindingDefinition> bindings)
    {
        var properties = new JsonObject();
        foreach (var binding in bindings)
        {
            properties[binding.Input] = BuildValueSchema(definition, binding);
            foreach (var alias in binding.Aliases ?? [])
            {
                // Built afresh for each alias instead of reusing the first schema. A
                // System.Text.Json node can belong to only one parent, so adding the same object
                // twice would throw.
                var aliasSchema = BuildValueSchema(definition, binding);
                aliasSchema["deprecated"] = true;
                properties[alias] = aliasSchema;
            }
        }

        return BuildSection(properties, bindings.Where(binding => binding.Required).Select(binding => binding.Input));
    }

    /// <summary>
    /// Derived values are always typed as strings, and the description names the producer that
    /// fills them.
    /// </summary>
    private static JsonObject BuildDerivedSection(IReadOnlyList<PresetTaskInputBindingDefinition> derivedBindings)
    {
        var properties = new JsonObject();
        foreach (var binding in derivedBindings)
        {
            properties[binding.Input] = new JsonObject
            {
                ["type"] = StringValueType,
                ["description"] = $"Computed by the client; producer: {binding.Producer}."
            };
        }

        return BuildSection(properties, derivedBindings.Where(binding => binding.Required).Select(binding => binding.Input));
    }

    /// <summary>
    /// Non-repository selections get an empty schema, which accepts any value. Only required
    /// repository selections without owner-project scope are listed as required.
    /// </summary>
    private static JsonObject BuildTargetsSection(PresetTaskDefinition definition)
    {
        var properties = new JsonObject();
        foreach (var selection in definition.TargetSelections)
        {
            properties[selection.Id] = IsRepositories(selection) ? BuildRepositoryListSchema(selection) : new JsonObject();
        }

        return BuildSection(properties, definition.TargetSelections.Where(IsRequiredRepositorySelection).Select(selection => selection.Id));
    }

    /// <summary>
    /// Each array item must have a non-empty path. accessType is limited to the selection's allowed
    /// access types, so an empty allowed list yields an empty enum.
    /// </summary>
    private static JsonObject BuildRepositoryListSchema(PresetTaskTargetSelectionDefinition selection)
    {
        return new JsonObject
        {
            ["type"] = "array",
            ["items"] = new JsonObject
            {
                ["type"] = "object",
                ["required"] = StringArray(["path"]),
                ["properties"] = new JsonObject
                {
                    ["path"] = new JsonObject { ["type"] = StringValueType, ["minLength"] = 1 },
                    ["name"] = new JsonObject { ["type"] = StringValueType },
                    ["displayName"] = new JsonObject { ["type"] = StringValueType },
                    ["accessType"] = new JsonObject
                    {
                        ["type"] = StringValueType,
                        ["enum"] = StringArray(selection.AllowedAccessTypes)
                    }
                }
            }
        };
    }

    private static JsonObject BuildTargetScopesSection(PresetTaskDefinition definition)
    {
        var properties = new JsonObject();
        foreach (var selection in definition.TargetSelections.Where(IsRepositories))
        {
            // Only the exact lowercase tokens "write" and "read" pass this filter. For example,
            // allowed ["read", "admin"] gives the enum ["read"].
            var accessTypes = selection.AllowedAccessTypes.Where(accessType => accessType is "write" or "read").ToArray();
            // A scope object must name both mode and accessType, and mode can only be "all".
            properties[selection.Id] = new JsonObject
            {
                ["type"] = "object",
                ["required"] = StringArray(["mode", "accessType"]),
                ["properties"] = new JsonObject
                {
                    ["mode"] = new JsonObject
                    {
                        ["type"] = StringValueType,
                        ["enum"] = StringArray(["all"])
                    },
                    ["accessType"] = new JsonObject
                    {
                        ["type"] = StringValueType,
                        ["enum"] = StringArray(accessTypes)
                    }
                }
            };
        }

        return BuildSection(properties, []);
    }

    /// <summary>
    /// Covers only bindings that IsFileInputBinding accepts. Each must give a non-empty path and
    /// may give a template, and none is required.
    /// </summary>
    private static JsonObject BuildFileInputsSection(PresetTaskDefinition definition, IReadOnlyList<PresetTaskInputBindingDefinition> bindings)
    {
        var properties = new JsonObject();
        foreach (var binding in bindings.Where(binding => IsFileInputBinding(definition, binding)))
        {
            properties[binding.Input] = new JsonObject
            {
                ["type"] = "object",
                ["required"] = StringArray(["path"]),
                ["properties"] = new JsonObject
                {
                    ["path"] = new JsonObject { ["type"] = StringValueType, ["minLength"] = 1 },
                    ["template"] = new JsonObject { ["type"] = StringValueType }
                }
            };
        }

        return BuildSection(properties, []);
    }

    private static JsonObject BuildSceneSection(PresetTaskSceneDefinition scene)
    {
        var sceneKeySchema = new JsonObject { ["type"] = StringValueType };
        // With no registrations there is no enum, so any string is accepted as the scene key.
        if (scene.Registrations.Count > 0)
        {
            sceneKeySchema["enum"] = StringArray(scene.Registrations.Select(registration => registration.SceneKey));
        }

        return BuildSection(new JsonObject { [SceneKeyInput] = sceneKeySchema }, []);
    }

    /// <summary>
    /// Uses the same type resolution as BuildParameter and BuildPlaceholder, so schema, parameter
    /// list and example agree. The fallback accepts a string, number, boolean, or array of strings.
    /// </summary>
    private static JsonObject BuildValueSchema(PresetTaskDefinition definition, PresetTaskInputBindingDefinition binding)
    {
        var valueType = ResolveValueType(definition, binding, FindField(definition, binding.Input));
        return valueType switch
        {
            CommandValueType => BuildCommandSchema(definition),
            BooleanValueType => new JsonObject { ["type"] = BooleanValueType },
            StringListValueType => new JsonObject
            {
                ["type"] = "array",
                ["items"] = new JsonObject { ["type"] = StringValueType }
            },
            StringValueType or UrlListValueType => new JsonObject { ["type"] = StringValueType },
            _ => new JsonObject
            {
                ["type"] = StringArray([StringValueType, "number", BooleanValueType, "array"]),
                ["items"] = new JsonObject { ["type"] = StringValueType }
            }
        };
    }

    /// <summary>
    /// Accepts either one bare command id or an array of at least one id from the catalog. For
    /// example, with commands a and b in single mode, "a" and ["b"] pass but ["a","b"] fails
    /// because of maxItems.
    /// </summary>
    private static JsonObject BuildCommandSchema(PresetTaskDefinition definition)
    {
        var catalog = definition.CommandCatalog!;
        var schema = new JsonObject
        {
            ["type"] = "array",
            ["items"] = new JsonObject
            {
                ["type"] = StringValueType,
                ["enum"] = StringArray(catalog.Commands.Select(command => command.Id))
            },
            ["minItems"] = 1
        };
        if (string.Equals(catalog.SelectionMode, SingleSelectionMode, StringComparison.OrdinalIgnoreCase))
        {
            schema["maxItems"] = 1;
        }

        return new JsonObject
        {
            ["anyOf"] = new JsonArray(
                new JsonObject { ["type"] = StringValueType, ["enum"] = StringArray(catalog.Commands.Select(command => command.Id)) },
                schema)
        };
    }

    /// <summary>
    /// Fills in only required values, and leaves out a section entirely when it would be empty, so
    /// the example shows the smallest valid input.
    /// </summary>
    private static JsonObject BuildExample(PresetTaskDefinition definition, string locale, PresetTaskSchemaScenes? scenes)
    {
        var presetTaskInput = new JsonObject();
        var inputs = new JsonObject();
        foreach (var binding in GetInputBindings(definition).Where(binding => binding.Required))
        {
            inputs[binding.Input] = BuildPlaceholder(definition, binding);
        }

        if (inputs.Count > 0)
        {
            presetTaskInput["inputs"] = inputs;
        }

        var derived = new JsonObject();
        foreach (var binding in definition.InputBindings.Where(binding => binding.Producer is not null && binding.Required))
        {
            // Derived values are written as the input name in angle brackets, for example "<hash>"
            // for an input named hash.
            derived[binding.Input] = Placeholder(binding.Input);
        }

        if (derived.Count > 0)
        {
            presetTaskInput["derived"] = derived;
        }

        var targets = new JsonObject();
        // Each required repository selection gets one placeholder repository. It carries the first
        // allowed access type, or no accessType when the list is empty.
        foreach (var selection in definition.TargetSelections.Where(IsRequiredRepositorySelection))
        {
            var repositoryTarget = new JsonObject { ["path"] = PlaceholderRepositoryPath };
            var accessType = selection.AllowedAccessTypes.FirstOrDefault();
            if (accessType is not null)
            {
                repositoryTarget["accessType"] = accessType;
            }

            targets[selection.Id] = new JsonArray(repositoryTarget);
        }

        if (targets.Count > 0)
        {
            presetTaskInput["targets"] = targets;
        }

        // The scene is included only when a default scene key exists and is not empty.
        if (scenes?.DefaultSceneKey is { Length: > 0 } defaultSceneKey)
        {
            presetTaskInput["scene"] = new JsonObject { [SceneKeyInput] = defaultSceneKey };
        }

        var requestExample = new JsonObject
        {
            ["title"] = "<session title>",
            ["projectId"] = PlaceholderProjectId,
            [PresetTaskIdField] = definition.Id,
            [PresetTaskLocaleField] = locale,
            ["presetTaskInput"] = presetTaskInput
        };
        // A vault default target, matched without regard to case, adds the two fields that
        // RequiredRequestFields also lists for vault targets.
        if (IsVaultTarget(definition))
        {
            requestExample["targetType"] = "vault";
            requestExample["outputVaultId"] = PlaceholderVaultId;
        }

        return requestExample;
    }

    /// <summary>
    /// title and projectId are always required. The vault fields are added under the same
    /// IsVaultTarget check that BuildExample uses.
    /// </summary>
    private static List<string> RequiredRequestFields(PresetTaskDefinition definition)
    {
        var fields = new List<string> { "title", "projectId" };
        if (IsVaultTarget(definition))
        {
            fields.Add("targetType");
            fields.Add("outputVaultId");
        }

        return fields;
    }

    private static bool IsVaultTarget(PresetTaskDefinition definition)
    {
        return string.Equals(definition.DefaultTargetType, "vault", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Prefers the field's first option value and falls back to the input name in angle brackets.
    /// For example, a "multiple" field with no options bound to tags yields ["&lt;tags&gt;"], and a
    /// command parameter yields an array holding the first command id.
    /// </summary>
    private static JsonNode BuildPlaceholder(PresetTaskDefinition definition, PresetTaskInputBindingDefinition binding)
    {
        var field = FindField(definition, binding.Input);
        var valueType = ResolveValueType(definition, binding, field);
        var option = field?.ComponentProps.Options.FirstOrDefault()?.Value;
        return valueType switch
        {
            CommandValueType => new JsonArray(definition.CommandCatalog!.Commands.FirstOrDefault()?.Id ?? Placeholder(binding.Input)),
            StringListValueType => StringArray([option ?? Placeholder(binding.Input)]),
            BooleanValueType => JsonValue.Create(false),
            UrlListValueType => JsonValue.Create(PlaceholderUrl),
            _ => JsonValue.Create(option ?? Placeholder(binding.Input))
        };
    }

    /// <summary>
    /// Wraps a key in angle brackets, for example "branch" becomes "&lt;branch&gt;".
    /// </summary>
    private static string Placeholder(string key) => $"<{key}>";

    /// <summary>
    /// Shared section shape: a closed object with the given properties, plus "required" only when
    /// at least one key is required.
    /// </summary>
    private static JsonObject BuildSection(JsonObject properties, IEnumerable<string> requiredKeys)
    {
        var schema = new JsonObject
        {
            ["type"] = "object",
            ["properties"] = properties,
            ["additionalProperties"] = false
        };
        var required = requiredKeys.ToList();
        if (required.Count > 0)
        {
            schema["required"] = StringArray(required);
        }

        return schema;
    }

    private static JsonArray StringArray(IEnumerable<string> values)
    {
        var array = new JsonArray();
        foreach (var value in values)
        {
            array.Add(JsonValue.Create(value));
        }

        return array;
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins. A Producer gives string. A name
    /// matching the catalog's ParameterId, ignoring case, gives command. A missing field gives the
    /// loose value type. After that the field decides.
    /// </summary>
    private static string ResolveValueType(PresetTaskDefinition definition, PresetTaskInputBindingDefinition binding, PresetTaskPanelFieldDefinition? field)
    {
        if (binding.Producer is not null)
        {
            return StringValueType;
        }

        if (definition.CommandCatalog is not null
            && string.Equals(definition.CommandCatalog.ParameterId, binding.Input, StringComparison.OrdinalIgnoreCase))
        {
            return CommandValueType;
        }

        if (field is null)
        {
            return ScalarOrArrayValueType;
        }

        // This switch on field.ValueType is case-sensitive, unlike the ignore-case checks for
        // transform and renderer below. For example, a "text" renderer whose field ValueType is
        // "Boolean" falls through and resolves to string.
        return field.ValueType switch
        {
            BooleanValueType => BooleanValueType,
            "multiple" => StringListValueType,
            SingleSelectionMode => StringValueType,
            _ when string.Equals(binding.Transform, UrlListTransform, StringComparison.OrdinalIgnoreCase)
                || string.Equals(binding.ValueType, UrlListTransform, StringComparison.OrdinalIgnoreCase) => UrlListValueType,
            _ when field.Renderer.ToLowerInvariant() is "text" or MultilineTextRenderer or "hero-override" => StringValueType,
            _ => ScalarOrArrayValueType
        };
    }

    /// <summary>
    /// A file input is a user-entered, non-scene binding whose field uses the haginput input type
    /// with the multiline-text renderer, both compared without regard to case.
    /// </summary>
    private static bool IsFileInputBinding(PresetTaskDefinition definition, PresetTaskInputBindingDefinition binding)
    {
        var field = FindField(definition, binding.Input);
        return binding.Producer is null
            && !IsSceneKeyBinding(binding)
            && field is not null
            && string.Equals(field.InputType, HaginputInputType, StringComparison.OrdinalIgnoreCase)
            && string.Equals(field.Renderer, MultilineTextRenderer, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Repository selections scoped from the owner project are excluded even when marked required,
    /// so they never become required in the schema or the example.
    /// </summary>
    private static bool IsRequiredRepositorySelection(PresetTaskTargetSelectionDefinition selection)
    {
        return IsRepositories(selection)
            && selection.Required
            && !string.Equals(selection.ScopeSource, OwnerProjectScopeSource, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsRepositories(PresetTaskTargetSelectionDefinition selection)
    {
        return string.Equals(selection.Kind, RepositoriesKind, StringComparison.OrdinalIgnoreCase);
    }

    private static IEnumerable<PresetTaskInputBindingDefinition> GetInputBindings(PresetTaskDefinition definition)
    {
        // Used for the inputs and fileInputs sections and for the example inputs, so derived and
        // scene key bindings never appear there.
        return definition.InputBindings.Where(binding => binding.Producer is null && !IsSceneKeyBinding(binding));
    }

    private static IEnumerable<PresetTaskInputBindingDefinition> GetParameterBindings(PresetTaskDefinition definition)
    {
        // Keeps derived bindings and drops only the scene key binding. Parameters and the summary
        // count use this set.
        return definition.InputBindings.Where(binding => !IsSceneKeyBinding(binding));
    }

    private static bool IsSceneKeyBinding(PresetTaskInputBindingDefinition binding)
    {
        return string.Equals(binding.Input, SceneKeyInput, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Searches every panel section for the first field whose Output matches the name, ignoring
    /// case, and returns null when none does. Every caller handles that null.
    /// </summary>
    private static PresetTaskPanelFieldDefinition? FindField(PresetTaskDefinition definition, string output)
    {
        return definition.Panel.Sections
            .SelectMany(section => section.Fields)
            .FirstOrDefault(field => string.Equals(field.Output, output, StringComparison.OrdinalIgnoreCase));
    }
}
