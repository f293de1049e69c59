/*
 * Checks prompt templates and their metadata and reports every problem as a ValidationResult
 * instead of throwing. Syntax checking is handed to the injected Handlebars renderer, metadata
 * checking runs a fixed series of field rules and collects all their errors, and parameter
 * consistency compares names pulled from the template by a regex with the names declared in the
 * metadata. The three public checks share only the renderer and can be called in any order.
 * ValidateMetadataSchema changes the metadata it is given: it normalizes the unified appendices
 * and fills a null image StyleTags with an empty list.
 */
using System.Linq;
using System.Text.RegularExpressions;
using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.ClaudeHelper.Prompts.Models;
using CalsaBex.Application.DTOs;
using ValidationResult = CalsaBex.Application.DTOs.ValidationResult;

namespace CalsaBex.Application.Services;

/// <summary>
/// Validates prompt templates and metadata
/// </summary>
public class PromptValidator
{
    /// <summary>
    /// Only ValidateHandlebarsSyntax uses the renderer; the metadata and parameter checks do their
    /// work without it.
    /// </summary>
    private readonly HandlebarsTemplateRenderer _templateRenderer;

    /// <summary>
    /// A null renderer is rejected here, so the syntax check can call it without a null test.
    /// </summary>
    public PromptValidator(HandlebarsTemplateRenderer templateRenderer)
    {
        _templateRenderer = templateRenderer ?? throw new ArgumentNullException(nameof(templateRenderer));
    }

    /// <summary>
    /// Validates Handlebars syntax
    /// </summary>
    public ValidationResult ValidateHandlebarsSyntax(string template, string? templatePath = null)
    {
        // A null, empty or whitespace-only template fails here with a position of 1:1, so the
        // renderer never sees it.
        if (string.IsNullOrWhiteSpace(template))
        {
            return ValidationResult.Failure(new ValidationError
            {
                Type = "syntax",
                Message = "Template content cannot be empty",
                Line = 1,
                Column = 1
            });
        }

        // The optional templatePath is passed to the renderer unchanged along with the template
        // text.
        var handlebarsResult = _templateRenderer.ValidateSyntax(template, templatePath);

        if (!handlebarsResult.IsValid)
        {
            // Renderer errors are plain strings with no position, so Line and Column stay null;
            // each string becomes its own error entry.
            var errors = handlebarsResult.Errors.Select(error => new ValidationError
            {
                Type = "syntax",
                Message = error,
                Line = null,
                Column = null
            }).ToList();

            return ValidationResult.Failure(errors.ToArray());
        }

        // Success means the blank check passed and the renderer reported the template as valid.
        return ValidationResult.Success();
    }

    /// <summary>
    /// Validates metadata schema
    /// </summary>
    public ValidationResult ValidateMetadataSchema(PromptMetadata metadata)
    {
        // A null metadata object returns this single error at once, so none of the checks below
        // run and nothing is normalized.
        if (metadata == null)
        {
            return ValidationResult.Failure(new ValidationError
            {
                Type = "metadata",
                Message = "Metadata cannot be null",
                Field = "metadata"
            });
        }

        // Checks do not stop at the first failure; every rule adds to this list, so one call
        // reports all problems in the order the checks appear.
        var errors = new List<ValidationError>();
        // Normalisation must run before the GetEffective calls below, because those read the
        // unified appendices that this step settles.
        metadata.NormalizeUnifiedAppendices();
        // These effective values are read once, after normalization, and every later check uses
        // these locals rather than reading the metadata again.
        var effectiveTemplateRef = metadata.GetEffectiveTemplateRef();
        var effectiveImage = metadata.GetEffectiveImage();
        var effectiveScenarioConfiguration = metadata.GetEffectiveScenarioConfiguration();
        var effectiveInfoSections = metadata.GetEffectiveInfoSections();
        var effectiveIcon = metadata.GetEffectiveIcon();

        // Required fields
        if (string.IsNullOrWhiteSpace(metadata.Scenario))
        {
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = "Scenario is required",
                Field = "scenario"
            });
        }

        if (string.IsNullOrWhiteSpace(metadata.Locale))
        {
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = "Locale is required",
                Field = "locale"
            });
        }

        // Locale/language separation: locale must be valid BCP 47 format
        if (!string.IsNullOrWhiteSpace(metadata.Locale) && !IsValidLocale(metadata.Locale))
        {
            // Example: 'en-US' and 'zh' pass, while 'en-us', 'EN-US', 'en_US' and 'eng' fail. A
            // blank locale is skipped here, so it gets only the 'required' error above.
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = $"Invalid locale format: {metadata.Locale}. Expected BCP 47 format (e.g., 'en-US', 'zh-CN')",
                Field = "locale"
            });
        }

        // Version is optional: a blank version passes, and only a non-blank value is
        // format-checked.
        if (!string.IsNullOrWhiteSpace(metadata.Version) && !IsValidSemanticVersion(metadata.Version))
        {
            // Example: '1.0.0' passes and so does '1.0.0-beta', because the pattern is only
            // anchored at the start; '1.0' and 'v1.0.0' fail.
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = $"Invalid version format: {metadata.Version}. Expected semantic version format (e.g., '1.0.0')",
                Field = "version"
            });
        }

        // A null icon means none was given and is allowed; only a present but blank value is
        // rejected. The image and scenario checks below follow the same null-versus-blank rule.
        if (effectiveIcon != null && string.IsNullOrWhiteSpace(effectiveIcon))
        {
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = "Icon must be a non-empty string when provided",
                Field = "icon"
            });
        }

        // Validate parameters
        if (metadata.Parameters == null || metadata.Parameters.Count == 0)
        {
            // A null or empty parameter list gives one error, and the per-parameter checks in the
            // else branch are skipped.
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = "At least one parameter must be defined",
                Field = "parameters"
            });
        }
        else
        {
            for (int i = 0; i < metadata.Parameters.Count; i++)
            {
                // The field path carries the index, so a nameless third parameter is reported as
                // 'parameters[2].name'.
                var param = metadata.Parameters[i];
                if (string.IsNullOrWhiteSpace(param.Name))
                {
                    errors.Add(new ValidationError
                    {
                        Type = "metadata",
                        Message = $"Parameter at index {i} has no name",
                        Field = $"parameters[{i}].name"
                    });
                }

                if (string.IsNullOrWhiteSpace(param.Type))
                {
                    // The message uses param.Name even when that name is blank, so one parameter
                    // with neither name nor type gets two errors.
                    errors.Add(new ValidationError
                    {
                        Type = "metadata",
                        Message = $"Parameter '{param.Name}' has no type",
                        Field = $"parameters[{i}].type"
                    });
                }
            }
        }

        // Scenarios starting with "openspec-v1-" (any casing) may omit image metadata; every other
        // scenario, including a null one, must supply it.
        if (effectiveImage == null && !(metadata.Scenario?.StartsWith("openspec-v1-", StringComparison.OrdinalIgnoreCase) ?? false))
        {
            // Example: scenario 'OpenSpec-V1-intro' with no image passes, while 'openspec-intro'
            // or a null scenario with no image gets this error.
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = "Image metadata is required for non-OpenSpec prompts",
                Field = "image"
            });
        }

        // The association is read after normalization, like the other effective values, and only
        // 'co-located' and 'template-ref' are accepted.
        var templateAssociation = metadata.GetEffectiveTemplateAssociation();
        // Any association other than these two values, compared without regard to case, is
        // reported, including a null one.
        if (!string.Equals(templateAssociation, "co-located", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(templateAssociation, "template-ref", StringComparison.OrdinalIgnoreCase))
        {
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = $"Unsupported template association: {templateAssociation}",
                Field = "templateRef"
            });
        }

        // Only a 'template-ref' association needs a non-blank reference; a 'co-located'
        // association never reads effectiveTemplateRef.
        if (string.Equals(templateAssociation, "template-ref", StringComparison.OrdinalIgnoreCase) &&
            string.IsNullOrWhiteSpace(effectiveTemplateRef))
        {
            errors.Add(new ValidationError
            {
                Type = "metadata",
                Message = "Template reference is required when using a shared template",
                Field = "templateRef"
            });
        }

        // The image sub-checks run only when an image is present; a missing image was already
        // judged by the OpenSpec rule above.
        if (effectiveImage != null)
        {
            // This writes an empty list back onto the image object, so StyleTags is never null
            // after validation, and the Any check below cannot throw.
            effectiveImage.StyleTags ??= [];

            if (effectiveImage.Prompt != null && string.IsNullOrWhiteSpace(effectiveImage.Prompt))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Image prompt must be a non-empty string when provided",
                    Field = "image.prompt"
                });
            }

            if (effectiveImage.Alt != null && string.IsNullOrWhiteSpace(effectiveImage.Alt))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Image alt must be a non-empty string when provided",
                    Field = "image.alt"
                });
            }

            if (effectiveImage.StageStyleKey != null && string.IsNullOrWhiteSpace(effectiveImage.StageStyleKey))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Image stageStyleKey must be a non-empty string when provided",
                    Field = "image.stageStyleKey"
                });
            }

            if (effectiveImage.StageStyleLabel != null && string.IsNullOrWhiteSpace(effectiveImage.StageStyleLabel))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Image stageStyleLabel must be a non-empty string when provided",
                    Field = "image.stageStyleLabel"
                });
            }

            if (effectiveImage.ArtStyle != null && string.IsNullOrWhiteSpace(effectiveImage.ArtStyle))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Image artStyle must be a non-empty string when provided",
                    Field = "image.artStyle"
                });
            }

            if (effectiveImage.DisplayMode != null && string.IsNullOrWhiteSpace(effectiveImage.DisplayMode))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Image displayMode must be a non-empty string when provided",
                    Field = "image.displayMode"
                });
            }

            if (effectiveImage.PromptDirection != null && string.IsNullOrWhiteSpace(effectiveImage.PromptDirection))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Image promptDirection must be a non-empty string when provided",
                    Field = "image.promptDirection"
                });
            }

            // A null tag counts as blank too, and the list yields one error however many bad tags
            // it holds.
            if (effectiveImage.StyleTags.Any(tag => string.IsNullOrWhiteSpace(tag)))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Image styleTags cannot contain empty values",
                    Field = "image.styleTags"
                });
            }
        }

        // Scenario configuration is optional; when present, each string field may be null but not
        // blank.
        if (effectiveScenarioConfiguration != null)
        {
            if (effectiveScenarioConfiguration.ScriptKey != null && string.IsNullOrWhiteSpace(effectiveScenarioConfiguration.ScriptKey))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Scenario scriptKey must be a non-empty string when provided",
                    Field = "scenarioConfiguration.scriptKey"
                });
            }

            if (effectiveScenarioConfiguration.GroupKey != null && string.IsNullOrWhiteSpace(effectiveScenarioConfiguration.GroupKey))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Scenario groupKey must be a non-empty string when provided",
                    Field = "scenarioConfiguration.groupKey"
                });
            }

            if (effectiveScenarioConfiguration.DisplayName != null &&
                string.IsNullOrWhiteSpace(effectiveScenarioConfiguration.DisplayName))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Scenario displayName must be a non-empty string when provided",
                    Field = "scenarioConfiguration.displayName"
                });
            }

            if (effectiveScenarioConfiguration.DisplayNameKey != null &&
                string.IsNullOrWhiteSpace(effectiveScenarioConfiguration.DisplayNameKey))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Scenario displayNameKey must be a non-empty string when provided",
                    Field = "scenarioConfiguration.displayNameKey"
                });
            }

            if (effectiveScenarioConfiguration.DescriptionKey != null &&
                string.IsNullOrWhiteSpace(effectiveScenarioConfiguration.DescriptionKey))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Scenario descriptionKey must be a non-empty string when provided",
                    Field = "scenarioConfiguration.descriptionKey"
                });
            }

            if (effectiveScenarioConfiguration.Description != null &&
                string.IsNullOrWhiteSpace(effectiveScenarioConfiguration.Description))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Scenario description must be a non-empty string when provided",
                    Field = "scenarioConfiguration.description"
                });
            }

            // An enabled scenario needs scriptKey, groupKey and sortOrder. A blank key here can
            // add a second error for the same field alongside the "when provided" error above.
            if (effectiveScenarioConfiguration.Enabled)
            {
                if (string.IsNullOrWhiteSpace(effectiveScenarioConfiguration.ScriptKey))
                {
                    errors.Add(new ValidationError
                    {
                        Type = "metadata",
                        Message = "Scenario scriptKey is required when scenario is enabled",
                        Field = "scenarioConfiguration.scriptKey"
                    });
                }

                if (string.IsNullOrWhiteSpace(effectiveScenarioConfiguration.GroupKey))
                {
                    errors.Add(new ValidationError
                    {
                        Type = "metadata",
                        Message = "Scenario groupKey is required when scenario is enabled",
                        Field = "scenarioConfiguration.groupKey"
                    });
                }

                // SortOrder is only tested for null, so any value, including 0 or a negative
                // number, meets the requirement.
                if (effectiveScenarioConfiguration.SortOrder == null)
                {
                    errors.Add(new ValidationError
                    {
                        Type = "metadata",
                        Message = "Scenario sortOrder is required when scenario is enabled",
                        Field = "scenarioConfiguration.sortOrder"
                    });
                }
            }
        }

        // Field paths carry the section index, so
        // "appendices.runtime.infoSections[2].items[0].label" points at the third section's first
        // item.
        for (var sectionIndex = 0; sectionIndex < effectiveInfoSections.Count; sectionIndex++)
        {
            // The loop reads Count directly, so the effective info sections must be a list; an
            // empty list skips the loop.
            var section = effectiveInfoSections[sectionIndex];
            var fieldPrefix = $"appendices.runtime.infoSections[{sectionIndex}]";

            if (string.IsNullOrWhiteSpace(section.Kind))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Read-only info section kind must be a non-empty string",
                    Field = $"{fieldPrefix}.kind"
                });
            }

            if (string.IsNullOrWhiteSpace(section.Title))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Read-only info section title must be a non-empty string",
                    Field = $"{fieldPrefix}.title"
                });
            }

            if (section.Items == null || section.Items.Count == 0)
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = "Read-only info section must contain at least one item",
                    Field = $"{fieldPrefix}.items"
                });
                // A section with no items gets one error and no per-item checks, so the inner loop
                // never sees a null list.
                continue;
            }

            // Item paths nest inside the section path, for example
            // 'appendices.runtime.infoSections[0].items[1].value'.
            for (var itemIndex = 0; itemIndex < section.Items.Count; itemIndex++)
            {
                var item = section.Items[itemIndex];
                var itemFieldPrefix = $"{fieldPrefix}.items[{itemIndex}]";

                if (string.IsNullOrWhiteSpace(item.Label))
                {
                    errors.Add(new ValidationError
                    {
                        Type = "metadata",
                        Message = "Read-only info item label must be a non-empty string",
                        Field = $"{itemFieldPrefix}.label"
                    });
                }

                if (string.IsNullOrWhiteSpace(item.Value))
                {
                    errors.Add(new ValidationError
                    {
                        Type = "metadata",
                        Message = "Read-only info item value must be a non-empty string",
                        Field = $"{itemFieldPrefix}.value"
                    });
                }
            }
        }

        // Catalogued scenarios are tied to a set of locales, a stage style and an art style. The
        // style checks only apply when the image sets that style, and matching ignores case.
        if (PromptImageCatalog.TryGetEntry(metadata.Scenario, out var catalogEntry))
        {
            // A scenario with no catalog entry skips all three catalog checks. Because this locale
            // match ignores case, 'EN-us' can pass here even though the format check has already
            // flagged it.
            if (!catalogEntry.Locales.Contains(metadata.Locale, StringComparer.OrdinalIgnoreCase))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = $"Scenario '{metadata.Scenario}' is not planned for locale '{metadata.Locale}' in the fixed prompt image catalog",
                    Field = "locale"
                });
            }

            // The null-conditional read means a missing image, or one with no stage style, skips
            // this comparison; the same holds for the art style below.
            if (!string.IsNullOrWhiteSpace(effectiveImage?.StageStyleKey) &&
                !string.Equals(effectiveImage.StageStyleKey, catalogEntry.StageStyleKey, StringComparison.OrdinalIgnoreCase))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = $"Scenario '{metadata.Scenario}' must keep fixed stage style '{catalogEntry.StageStyleKey}'",
                    Field = "image.stageStyleKey"
                });
            }

            if (!string.IsNullOrWhiteSpace(effectiveImage?.ArtStyle) &&
                !string.Equals(effectiveImage.ArtStyle, catalogEntry.ArtStyle, StringComparison.OrdinalIgnoreCase))
            {
                errors.Add(new ValidationError
                {
                    Type = "metadata",
                    Message = $"Scenario '{metadata.Scenario}' must keep fixed art style '{catalogEntry.ArtStyle}'",
                    Field = "image.artStyle"
                });
            }

        }

        // The result is valid only when no check added an error; otherwise it carries every
        // collected error in check order.
        return errors.Count == 0
            ? ValidationResult.Success()
            : ValidationResult.Failure(errors.ToArray());
    }

    /// <summary>
    /// Validates parameter consistency between template and metadata
    /// </summary>
    public ValidationResult ValidateParameterConsistency(string template, PromptMetadata metadata)
    {
        // With no metadata or no parameters there is nothing to compare, so any placeholders in
        // the template go unreported.
        if (metadata == null || metadata.Parameters == null || metadata.Parameters.Count == 0)
        {
            // The template is not read on this path, so a null template is not examined when there
            // are no parameters.
            return ValidationResult.Success();
        }

        var errors = new List<ValidationError>();

        // Parameters defined in metadata
        var templateParameters = metadata.Parameters.Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Matching ignores case, so a "Name" parameter satisfies a "{{name}}" placeholder;
        // duplicate names that differ only in case collapse into one entry.
        var requiredParams = metadata.Parameters.Where(p => p.Required).Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Extract placeholders from template
        var templatePlaceholders = ExtractPlaceholdersFromTemplate(template);

        // Check that all required parameters are used in the template
        foreach (var param in requiredParams)
        {
            // Example: required parameter 'userName' and a template with only '{{ username }}'
            // count as a match, since both sets ignore case.
            if (!templatePlaceholders.Contains(param))
            {
                errors.Add(new ValidationError
                {
                    Type = "parameter",
                    Message = $"Required parameter '{param}' is not used in the template",
                    Field = param
                });
            }
        }

        // Check that all placeholders are defined in metadata
        foreach (var placeholder in templatePlaceholders)
        {
            // Example: '{{#each items}}' with no 'items' parameter is reported. Dotted paths such
            // as '{{user.name}}' never match the pattern, so they are never reported.
            if (!templateParameters.Contains(placeholder))
            {
                errors.Add(new ValidationError
                {
                    Type = "parameter",
                    Message = $"Placeholder '{{{{{placeholder}}}}}' is used in template but not defined in parameters",
                    Field = placeholder
                });
            }
        }

        // This success check reads only errors.Count, so an empty list means valid.
        return new ValidationResult
        {
            IsValid = errors.Count == 0,
            Errors = errors
        };
    }

    /// <summary>
    /// Collects bare identifier names from double-brace expressions into a case-insensitive set, so
    /// repeated uses of one name are counted once.
    /// </summary>
    private HashSet<string> ExtractPlaceholdersFromTemplate(string template)
    {
        var placeholders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Match {{paramName}} patterns, including whitespace around the parameter name, and the
        // parameter that opens an if, unless, each or with block (or an else if branch)
        var pattern = @"\{\{\s*(?:(?:#\s*(?:if|unless|each|with)|else\s+if)\s+)?([a-zA-Z_][a-zA-Z0-9_]*)\s*\}\}";

        // Traces: '{{ name }}' yields 'name', '{{#if isAdmin}}' yields 'isAdmin', '{{else if
        // other}}' yields 'other'. '{{/if}}', '{{> partial}}', '{{@index}}' and helpers with
        // arguments such as '{{format date}}' do not match.
        foreach (Match match in Regex.Matches(template, pattern))
        {
            // '{{else}}' and '{{this}}' match the identifier group, so those keywords are dropped
            // here. The comparison is case-sensitive, so 'Else' would be kept as a name.
            if (match.Groups.Count > 1 && match.Groups[1].Value is not ("else" or "this"))
            {
                placeholders.Add(match.Groups[1].Value);
            }
        }

        return placeholders;
    }

    /// <summary>
    /// The pattern accepts exactly two lower-case letters, optionally followed by a hyphen and two
    /// upper-case letters. Three-letter language codes and script subtags such as 'zh-Hant-TW' are
    /// rejected. A new Regex is built on each call.
    /// </summary>
    private static bool IsValidLocale(string locale)
    {
        // Validate BCP 47 locale format: language code (2 letters) + optional region code (2 letters)
        var regex = new System.Text.RegularExpressions.Regex(@"^[a-z]{2}(-[A-Z]{2})?$");
        return regex.IsMatch(locale);
    }

    /// <summary>
    /// Only the start is anchored, so any text after 'major.minor.patch' is accepted, for example
    /// '2.1.0-rc1' or '2.1.0x'.
    /// </summary>
    private static bool IsValidSemanticVersion(string version)
    {
        var regex = new System.Text.RegularExpressions.Regex(@"^\d+\.\d+\.\d+");
        return regex.IsMatch(version);
    }
}
