/*
 * Checks the bound hero settings and returns the first broken rule as a failure message naming the
 * config path, or success when none breaks. Primary professions are checked first, and their ids
 * and trimmed families are collected into case-insensitive sets. Secondary professions are then
 * checked against those sets, so the primary pass must come first. Each secondary must point to a
 * known primary id or to known primary families, and its family list and field-constraint keys may
 * hold no blanks or duplicates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Web.Configuration;

public class HeroSystemSettingsConfigurationValidator : IValidateOptions<HeroSystemSettingsConfiguration>
{
    /// <summary>
    /// Checks run in order and return at the first failure, so a call reports at most one problem.
    /// The options name is not used.
    /// </summary>
    public ValidateOptionsResult Validate(string? name, HeroSystemSettingsConfiguration? options)
    {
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

        // Both sets ignore case, so "Mage" and "mage" count as the same id. Ids are stored as
        // written, but families are trimmed before they are added.
        var primaryIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var primaryFamilies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var primary in options.PrimaryProfessions)
        {
            if (string.IsNullOrWhiteSpace(primary.Id))
            {
                return ValidateOptionsResult.Fail("App:HeroSettings:PrimaryProfessions contains an item with an empty id.");
            }

            if (string.IsNullOrWhiteSpace(primary.Name))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:PrimaryProfessions:{primary.Id}:Name must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(primary.Family))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:PrimaryProfessions:{primary.Id}:Family must not be empty.");
            }

            // HashSet.Add returns false when the value is already present, which is how duplicates
            // are found. Blank ids are rejected earlier, so they never reach the set.
            if (!primaryIds.Add(primary.Id))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:PrimaryProfessions contains duplicate id '{primary.Id}'.");
            }

            // Trimming lets a secondary's trimmed family, such as "warrior" written as " Warrior
            // ", match this entry.
            primaryFamilies.Add(primary.Family.Trim());
        }

        var secondaryIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var secondary in options.SecondaryProfessions)
        {
            // A new set for each secondary lets two secondaries name the same family, but one
            // secondary cannot list it twice.
            var declaredFamilies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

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

            // Either link is enough. If both are given, both are checked further down.
            if (string.IsNullOrWhiteSpace(secondary.PrimaryProfessionId)
                && secondary.CompatiblePrimaryFamilies.Count == 0)
            {
                return ValidateOptionsResult.Fail(
                    $"App:HeroSettings:SecondaryProfessions:{secondary.Id} must declare PrimaryProfessionId or CompatiblePrimaryFamilies.");
            }

            if (!secondaryIds.Add(secondary.Id))
            {
                return ValidateOptionsResult.Fail($"App:HeroSettings:SecondaryProfessions contains duplicate id '{secondary.Id}'.");
            }

            // The reference is trimmed and matched without case, so " knight" finds a primary
            // whose id is written "Knight" with no spaces.
            if (!string.IsNullOrWhiteSpace(secondary.PrimaryProfessionId)
                && !primaryIds.Contains(secondary.PrimaryProfessionId.Trim()))
            {
                return ValidateOptionsResult.Fail(
                    $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:PrimaryProfessionId references unknown primary id '{secondary.PrimaryProfessionId}'.");
            }

            // Each family is checked for blanks, then for a repeat within this secondary, then for
            // a match with the primary families. For example, ["Fighter", "fighter "] fails the
            // repeat check on the second entry.
            foreach (var family in secondary.CompatiblePrimaryFamilies)
            {
                if (string.IsNullOrWhiteSpace(family))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:CompatiblePrimaryFamilies cannot contain empty values.");
                }

                if (!declaredFamilies.Add(family.Trim()))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:CompatiblePrimaryFamilies contains duplicate family '{family}'.");
                }

                if (!primaryFamilies.Contains(family.Trim()))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:HeroSettings:SecondaryProfessions:{secondary.Id}:CompatiblePrimaryFamilies references unknown primary family '{family}'.");
                }
            }

            // Only the keys are checked. They are trimmed and compared without case, and the
            // constraint values are not examined here.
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

        // Reached only when every primary and secondary passes all the checks above.
        return ValidateOptionsResult.Success;
    }
}
