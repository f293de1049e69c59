/*
 * Checks caller-supplied file references for a preset task and turns each one into prompt text
 * that stands in for a multiline input. TryResolve walks the fileInputs object and maps each
 * property name to an input binding through FindFileInputBinding. It rejects repeated inputs and
 * inputs also given as text, then hands each entry to TryResolveEntry for parsing and path
 * resolution. ApplyReferences later writes each reference's rendered text into a copy of the
 * inputs under the binding's key. Property lookups ignore case, and resolution stops at the first
 * bad entry with a message.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CalsaBex.Application.Services;

/// <summary>
/// Key is the binding's input name, Path is the project-relative path from path resolution, and
/// Text is Template with that path substituted.
/// </summary>
public sealed record PresetTaskFileInputReference(
    string Key,
    string Path,
    string Template,
    string Text);

public static class PresetTaskFileInputResolver
{
    public const string FilePathPlaceholder = "{{filepath}}";
    public const string DefaultTemplate = "Read the requirements in {{filepath}} and carry them out completely.";

    private const string SceneKeyInput = "sceneKey";
    private const string MultilineTextRenderer = "multiline-text";
    private const string HaginputInputType = "haginput";
    /// <summary>
    /// Whitespace inside the braces and any letter case are accepted, so "{{ FilePath }}" also
    /// counts as the placeholder.
    /// </summary>
    private static readonly Regex PlaceholderPattern = new(
        @"\{\{\s*filepath\s*\}\}",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    public static bool TryResolve(
        PresetTaskDefinition definition,
        JsonElement fileInputs,
        JsonElement inputs,
        string? projectRoot,
        out List<PresetTaskFileInputReference> references,
        out string? failureMessage)
    {
        references = [];
        failureMessage = null;
        // A missing or non-object fileInputs means no file references, which counts as success
        // with an empty list.
        if (fileInputs.ValueKind != JsonValueKind.Object)
        {
            return true;
        }

        // Tracks binding input names rather than raw property names, so "Notes" and "notes" in one
        // object resolve to the same binding and are reported as a duplicate.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var property in fileInputs.EnumerateObject())
        {
            var binding = FindFileInputBinding(definition, property.Name);
            if (binding is null)
            {
                failureMessage = $"Preset task file input '{property.Name}' is not a multiline haginput field of preset '{definition.Id}'.";
                return false;
            }

            var key = binding.Input;
            if (!seen.Add(key))
            {
                failureMessage = $"Preset task file input '{key}' is supplied more than once.";
                return false;
            }

            // The conflict check covers the binding's aliases as well as its input name.
            if (HasInputValue(inputs, binding))
            {
                failureMessage = $"Preset task input '{key}' cannot be supplied both as text and as a file reference.";
                return false;
            }

            // On failure, references still holds the entries resolved before the failing one.
            if (!TryResolveEntry(definition, key, property.Value, projectRoot, out var reference, out failureMessage))
            {
                return false;
            }

            references.Add(reference);
        }

        return true;
    }

    public static JsonElement ApplyReferences(
        JsonElement inputs,
        IEnumerable<PresetTaskFileInputReference> references)
    {
        // Re-parses the raw JSON into a mutable object. Inputs that are not a JSON object are
        // replaced by an empty object.
        var root = inputs.ValueKind == JsonValueKind.Object
            ? JsonNode.Parse(inputs.GetRawText())?.AsObject() ?? []
            : [];
        foreach (var reference in references)
        {
            // Adds the key, or overwrites an existing property with exactly that name.
            root[reference.Key] = reference.Text;
        }

        // Cloning lets the returned element outlive the document, which is disposed when the
        // method returns.
        using var document = JsonDocument.Parse(root.ToJsonString());
        return document.RootElement.Clone();
    }

    public static string RenderTemplate(string template, string relativePath)
    {
        // A match evaluator inserts relativePath literally, so "$" sequences in a path are not
        // read as substitution tokens. For example, "Read {{filepath}} then {{ FILEPATH }}" with
        // "docs/a.md" replaces both occurrences.
        return PlaceholderPattern.Replace(template, _ => relativePath);
    }

    public static bool IsValidTemplate(string? template)
    {
        return !string.IsNullOrWhiteSpace(template) && PlaceholderPattern.IsMatch(template);
    }

    private static bool TryResolveEntry(
        PresetTaskDefinition definition,
        string key,
        JsonElement entry,
        string? projectRoot,
        out PresetTaskFileInputReference reference,
        out string? failureMessage)
    {
        reference = default!;
        failureMessage = null;
        if (entry.ValueKind != JsonValueKind.Object)
        {
            failureMessage = $"Preset task file input '{key}' must be an object with a path.";
            return false;
        }

        // A path that is a number, null, or blank text is rejected.
        if (!TryGetString(entry, "path", out var rawPath) || string.IsNullOrWhiteSpace(rawPath))
        {
            failureMessage = $"Preset task file input '{key}' requires a file path.";
            return false;
        }

        // The template is optional and falls back to the default. An explicit JSON null is not a
        // string, so it fails.
        var template = DefaultTemplate;
        if (TryGetProperty(entry, "template", out var templateElement))
        {
            if (templateElement.ValueKind != JsonValueKind.String)
            {
                failureMessage = $"Preset task file input '{key}' template must be a string.";
                return false;
            }

            template = templateElement.GetString() ?? string.Empty;
            if (!IsValidTemplate(template))
            {
                failureMessage = $"Preset task file input '{key}' template must not be blank and must contain {FilePathPlaceholder}.";
                return false;
            }
        }

        string relativePath;
        try
        {
            // ArgumentException and not-found errors map to distinct messages. Any other exception
            // propagates to the caller.
            ProjectTextFilePaths.ResolveSelectableFile(projectRoot, rawPath, out relativePath);
        }
        catch (ArgumentException exception)
        {
            failureMessage = $"Preset task file input '{key}' has an invalid file path '{rawPath}': {exception.Message}";
            return false;
        }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException)
        {
            failureMessage = $"Preset task file input '{key}' references '{rawPath}', which does not exist in the project.";
            return false;
        }

        reference = new PresetTaskFileInputReference(key, relativePath, template, RenderTemplate(template, relativePath));
        return true;
    }

    private static PresetTaskInputBindingDefinition? FindFileInputBinding(
        PresetTaskDefinition definition,
        string name)
    {
        // Only bindings with no Producer are eligible, and the sceneKey input is excluded even
        // when it is named.
        var binding = definition.InputBindings.FirstOrDefault(candidate =>
            candidate.Producer is null
            && !string.Equals(candidate.Input, SceneKeyInput, StringComparison.OrdinalIgnoreCase)
            && string.Equals(candidate.Input, name, StringComparison.OrdinalIgnoreCase));
        if (binding is null)
        {
            return null;
        }

        // Uses the first field across all sections whose Output matches the binding. The binding
        // counts only if that field is a haginput rendered as multiline text.
        var field = definition.Panel.Sections
            .SelectMany(section => section.Fields)
            .FirstOrDefault(candidate => string.Equals(candidate.Output, binding.Input, StringComparison.OrdinalIgnoreCase));
        return field is not null
            && string.Equals(field.InputType, HaginputInputType, StringComparison.OrdinalIgnoreCase)
            && string.Equals(field.Renderer, MultilineTextRenderer, StringComparison.OrdinalIgnoreCase)
                ? binding
                : null;
    }

    private static bool HasInputValue(JsonElement inputs, PresetTaskInputBindingDefinition binding)
    {
        return TryGetProperty(inputs, binding.Input, out _)
            || (binding.Aliases ?? Array.Empty<string>()).Any(alias => TryGetProperty(inputs, alias, out _));
    }

    private static bool TryGetString(JsonElement element, string propertyName, out string? value)
    {
        value = null;
        // GetString is assigned inside the condition, so value stays null whenever the property is
        // absent or not a string.
        return TryGetProperty(element, propertyName, out var child)
            && child.ValueKind == JsonValueKind.String
            && (value = child.GetString()) is not null;
    }

    /// <summary>
    /// Scans properties in order and returns the first case-insensitive name match. A non-object
    /// element always yields false.
    /// </summary>
    private static bool TryGetProperty(JsonElement element, string propertyName, out JsonElement value)
    {
        if (element.ValueKind == JsonValueKind.Object)
        {
            foreach (var property in element.EnumerateObject())
            {
                if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    value = property.Value;
                    return true;
                }
            }
        }

        value = default;
        return false;
    }
}
