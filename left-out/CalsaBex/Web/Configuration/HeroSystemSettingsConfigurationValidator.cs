/*
 * Validates the hero profession options and returns the first failure it finds. Both lists must be
 * non-empty, and each item needs an id, a name and a family, with ids unique within its own list.
 * Primary professions are processed first, which fills the id and family sets. Secondary
 * professions are then checked against those sets, so each one links to a known primary id or to
 * known primary families.
 */
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Web.Configuration;

/// <summary>
/// Validates hero system settings at startup so invalid professions fail fast.
/// </summary>
public class HeroSystemSettingsConfigurationValidator : IValidateOptions<HeroSystemSettingsConfiguration>
{
    public ValidateOptionsResult Validate(string? name, HeroSystemSettingsConfiguration? options)
    {
        // A missing section fails at once, so every later check can use options safely.
        if (options == null)
        {
            return ValidateOptionsResult.Fail("App:HeroSettings configuration is required.");
        }

        if (options.PrimaryProfessions.Count == 0)
        {
            return ValidateOptionsResult.Fail("App:HeroSettings:PrimaryProfessions must contain at least one item.");
        }

        if (options.SecondaryProfessions.Count == 0)
        {
            return ValidateOptionsResult.Fail("App:HeroSettings:SecondaryProfessions must contain at least one item.");
        }

        // Ids are compared ignoring case, and families are stored trimmed for the lookups that
        // secondaries make later.
        var primaryIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var primaryFamilies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var primary in options.PrimaryProfessions)
        {
            if (string.IsNullOrWhiteSpace(primary.Id))
            {
                return ValidateOptionsResult.Fail("App:HeroSettings:PrimaryProfessions contains an item with an empty id.");
            }

            // Name and Family are checked before the duplicate-id test, so an item that is both a
            // duplicate and missing its name reports the missing name.
            if (string.IsNullOrWhiteSpace(primary.Name))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:PrimaryProfessions:{primary.Id}:Name must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(primary.Family))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:PrimaryProfessions:{primary.Id}:Family must not be empty.");
            }

            // Ids are added exactly as written, without trimming.
            if (!primaryIds.Add(primary.Id))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:PrimaryProfessions contains duplicate id '{primary.Id}'.");
            }

            // Several primaries may share a family; this set only gathers the distinct family
            // names that secondaries can refer to.
            primaryFamilies.Add(primary.Family.Trim());
        }

        var secondaryIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var secondary in options.SecondaryProfessions)
        {
            if (string.IsNullOrWhiteSpace(secondary.Id))
            {
                return ValidateOptionsResult.Fail("App:HeroSettings:SecondaryProfessions contains an item with an empty id.");
            }

            if (string.IsNullOrWhiteSpace(secondary.Name))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:SecondaryProfessions:{secondary.Id}:Name must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(secondary.Family))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:SecondaryProfessions:{secondary.Id}:Family must not be empty.");
            }

            // A secondary must link to a primary in at least one of two ways. If it gives both a
            // primary id and families, both are checked below.
            if (string.IsNullOrWhiteSpace(secondary.PrimaryProfessionId) &&
                secondary.CompatiblePrimaryFamilies.Count == 0)
            {
                return ValidateOptionsResult.Fail(
                    $"App:HeroSettings:SecondaryProfessions:{secondary.Id} must declare PrimaryProfessionId or CompatiblePrimaryFamilies.");
            }

            if (!secondaryIds.Add(secondary.Id))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:SecondaryProfessions contains duplicate id '{secondary.Id}'.");
            }

            // The reference is trimmed before lookup and compared ignoring case, so "warrior "
            // matches a primary id of "Warrior".
            if (!string.IsNullOrWhiteSpace(secondary.PrimaryProfessionId) &&
                !primaryIds.Contains(secondary.PrimaryProfessionId.Trim()))
            {
                return ValidateOptionsResult.Fail(
                    $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:PrimaryProfessionId references unknown primary id '{secondary.PrimaryProfessionId}'.");
            }

            // Each compatible family must be non-blank, unique within this secondary after
            // trimming and ignoring case, and equal to a family that some primary declared.
            var compatibleFamilies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var compatiblePrimaryFamily in secondary.CompatiblePrimaryFamilies)
            {
                if (string.IsNullOrWhiteSpace(compatiblePrimaryFamily))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:CompatiblePrimaryFamilies cannot contain empty values.");
                }

                if (!compatibleFamilies.Add(compatiblePrimaryFamily.Trim()))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:CompatiblePrimaryFamilies contains duplicate family '{compatiblePrimaryFamily}'.");
                }

                if (!primaryFamilies.Contains(compatiblePrimaryFamily.Trim()))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:CompatiblePrimaryFamilies references unknown primary family '{compatiblePrimaryFamily}'.");
                }
            }

            // Only the constraint keys are checked here: each must be non-blank and unique within
            // this secondary, ignoring case and surrounding spaces.
            var fieldConstraintKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var fieldConstraint in secondary.FieldConstraints)
            {
                if (string.IsNullOrWhiteSpace(fieldConstraint.Key))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:FieldConstraints cannot contain empty keys.");
                }

                if (!fieldConstraintKeys.Add(fieldConstraint.Key.Trim()))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:FieldConstraints contains duplicate key '{fieldConstraint.Key}'.");
                }
            }
        }

        // Reached only when every primary and secondary item has passed every check.
        return ValidateOptionsResult.Success;
    }
}
