/*
 * Checks a hero avatar plugin's manifest against the source metadata resolved for it and returns
 * every problem found as a diagnostic with a stable code and a message. It collects problems
 * rather than throwing or stopping at the first failure. Validate runs the top-level manifest
 * checks first. For sources of kind "dlc" it then hands off to ValidateDlcCompatibility, and after
 * that it walks each style pack and its slots. For each slot, NormalizeAssetFilesBySize builds the
 * size-to-path map that the path, format, existence and size-coverage checks all read. The only
 * state is the injected options, and only the DLC collection name is read from them here.
 */
using Microsoft.Extensions.Options;
using Semver;

namespace CalsaBex.Application;

public sealed class HeroAvatarPluginManifestValidator
{
    /// <summary>
    /// A DLC version equal to this, ignoring case and surrounding whitespace, skips the
    /// minimum-version comparison, so development builds pass whatever minDlcVersion says.
    /// </summary>
    private const string DevelopmentDlcVersion = "0.0.0-dev";

    /// <summary>
    /// These are the only asset sizes recognised. Entries under other keys are dropped during
    /// normalisation, bundled plugins must supply all three, and other plugins must supply 512.
    /// </summary>
    private static readonly int[] NormalizedSizes = [64, 128, 512];
    private readonly HeroAvatarPluginOptions _options;

    public HeroAvatarPluginManifestValidator(IOptions<HeroAvatarPluginOptions> options)
    {
        // Options are read once here, so this instance keeps the values it was built with.
        _options = options.Value;
    }

    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public IReadOnlyList<HeroAvatarPluginDiagnostic> Validate(HeroAvatarPluginSource source)
    {
        // Checks append here and never return early, so one manifest can yield many diagnostics,
        // and an empty list means the manifest passed.
        var diagnostics = new List<HeroAvatarPluginDiagnostic>();
        HeroAvatarPluginManifest manifest = source.Manifest;

        if (string.IsNullOrWhiteSpace(manifest.SchemaVersion))
            diagnostics.Add(CreateDiagnostic("manifest-schema-version-missing", "Manifest schemaVersion is required."));

        if (string.IsNullOrWhiteSpace(manifest.PluginId))
            diagnostics.Add(CreateDiagnostic("plugin-id-missing", "Manifest pluginId is required."));

        if (string.IsNullOrWhiteSpace(manifest.DisplayName))
            diagnostics.Add(CreateDiagnostic("display-name-missing", "Manifest displayName is required."));

        // A blank version gets only the missing code. Otherwise the trimmed value is parsed with
        // every SemVersionStyles leniency enabled, and only a parse failure is reported.
        if (string.IsNullOrWhiteSpace(manifest.Version))
            diagnostics.Add(CreateDiagnostic("plugin-version-missing", "Manifest version is required."));
        else if (!SemVersion.TryParse(manifest.Version.Trim(), SemVersionStyles.Any, out _))
            diagnostics.Add(CreateDiagnostic("plugin-version-invalid", "Manifest version must be a semantic version."));

        // Compared ignoring case, so "DLC" in the manifest matches a "dlc" provider.
        if (!string.Equals(manifest.SourceKind, source.SourceKind, StringComparison.OrdinalIgnoreCase))
            diagnostics.Add(CreateDiagnostic("source-kind-mismatch", $"Manifest sourceKind '{manifest.SourceKind}' must match provider source '{source.SourceKind}'."));

        if (manifest.StylePacks.Count == 0)
            diagnostics.Add(CreateDiagnostic("style-packs-missing", "Manifest must declare at least one stylePack."));

        // The provider's kind decides whether the DLC checks run, not the manifest's kind, and
        // they run before any style pack is examined.
        if (string.Equals(source.SourceKind, "dlc", StringComparison.OrdinalIgnoreCase))
            ValidateDlcCompatibility(source, manifest, diagnostics);

        // Keys are trimmed and compared ignoring case, so "Neon" and " neon " count as duplicates.
        // The later pack is reported but still validated in full.
        var styleKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (HeroAvatarStylePackManifest stylePack in manifest.StylePacks)
        {
            if (string.IsNullOrWhiteSpace(stylePack.StyleKey))
            {
                diagnostics.Add(CreateDiagnostic("style-key-missing", "stylePack.styleKey is required."));
                // A pack with no key skips all of its other checks, including every slot.
                continue;
            }

            if (!styleKeys.Add(stylePack.StyleKey.Trim()))
                diagnostics.Add(CreateDiagnostic("style-key-duplicate", $"Duplicate styleKey '{stylePack.StyleKey}' was found in plugin '{manifest.PluginId}'."));

            if (string.IsNullOrWhiteSpace(stylePack.Label))
                diagnostics.Add(CreateDiagnostic("style-label-missing", $"stylePack '{stylePack.StyleKey}' is missing label."));

            if (string.IsNullOrWhiteSpace(stylePack.Summary))
                diagnostics.Add(CreateDiagnostic("style-summary-missing", $"stylePack '{stylePack.StyleKey}' is missing summary."));

            if (!string.Equals(stylePack.VariantType, "palette", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(stylePack.VariantType, "profession", StringComparison.OrdinalIgnoreCase))
            {
                diagnostics.Add(CreateDiagnostic("variant-type-invalid", $"stylePack '{stylePack.StyleKey}' must use variantType 'palette' or 'profession'."));
            }

            if (stylePack.Slots.Count is < 1 or > 12)
            {
                diagnostics.Add(CreateDiagnostic("slot-count-invalid", $"stylePack '{stylePack.StyleKey}' must declare between 1 and 12 slots."));
                // Outside 1 to 12 slots, the per-slot checks and the sequence check are skipped,
                // so an empty pack reports only this code.
                continue;
            }

            // Each repeat after the first is reported, and the same pack will also fail the
            // sequence check below.
            var seenSlots = new HashSet<int>();
            foreach (HeroAvatarSlotManifest slot in stylePack.Slots)
            {
                if (!seenSlots.Add(slot.Slot))
                    diagnostics.Add(CreateDiagnostic("slot-duplicate", $"stylePack '{stylePack.StyleKey}' contains duplicate slot '{slot.Slot}'."));

                if (slot.Slot is < 1 or > 12)
                    diagnostics.Add(CreateDiagnostic("slot-range-invalid", $"stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' must be between 1 and 12."));

                if (string.IsNullOrWhiteSpace(slot.VariantKey) || string.IsNullOrWhiteSpace(slot.VariantLabel))
                    diagnostics.Add(CreateDiagnostic("variant-metadata-missing", $"stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' must define variantKey and variantLabel."));

                if (string.IsNullOrWhiteSpace(slot.Accent))
                    diagnostics.Add(CreateDiagnostic("accent-missing", $"stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' is missing accent."));

                // Merges AssetFilesBySize with the single AssetFile into one map keyed by 64, 128
                // or 512, and every later asset check reads this map, not the raw slot fields.
                Dictionary<int, string> assetFilesBySize = NormalizeAssetFilesBySize(slot);
                if (assetFilesBySize.Count == 0)
                    diagnostics.Add(CreateDiagnostic("asset-file-missing", $"stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' must declare assetFile or assetFilesBySize."));

                // Each path is checked for shape, then for the AVIF format, then for presence on
                // disk. The first failure for a size ends the checks for that size only.
                foreach ((int size, string assetFile) in assetFilesBySize)
                {
                    if (!IsSafeRelativeAssetPath(assetFile))
                    {
                        diagnostics.Add(CreateDiagnostic("asset-file-invalid", $"stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' uses an invalid asset path for size '{size}'."));
                        continue;
                    }

                    if (!HeroAvatarFormat.IsAvifAssetPath(assetFile))
                    {
                        diagnostics.Add(CreateDiagnostic("asset-format-unsupported", $"Plugin '{manifest.PluginId}' stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' must use an .avif asset for size '{size}'."));
                        continue;
                    }

                    // Existence is checked only when the source has a root directory; without one,
                    // any well-formed AVIF path passes.
                    if (!string.IsNullOrWhiteSpace(source.PluginRootPath) && !AssetFileExists(source, assetFile))
                        diagnostics.Add(CreateDiagnostic("asset-file-not-found", $"Plugin '{manifest.PluginId}' is missing asset '{assetFile}' for size '{size}'."));
                }

                // Coverage is judged on the map even when some of its paths failed above. Example:
                // a bundled slot declaring only AssetFile yields {512} and reports missing sizes
                // "64, 128". A non-bundled slot with only {64, 128} reports
                // asset-size-512-missing.
                if (source.IsBundled)
                {
                    List<int> missingSizes = NormalizedSizes.Where(size => !assetFilesBySize.ContainsKey(size)).ToList();
                    if (missingSizes.Count > 0)
                        diagnostics.Add(CreateDiagnostic("bundled-asset-sizes-incomplete", $"Bundled stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' is missing sizes {string.Join(", ", missingSizes)}."));
                }
                else if (!assetFilesBySize.ContainsKey(512))
                {
                    diagnostics.Add(CreateDiagnostic("asset-size-512-missing", $"Plugin '{manifest.PluginId}' stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' must provide size 512."));
                }

                if (string.IsNullOrWhiteSpace(slot.Alt))
                    diagnostics.Add(CreateDiagnostic("alt-missing", $"stylePack '{stylePack.StyleKey}' slot '{slot.Slot}' is missing alt text."));
            }

            // Slots must be exactly 1..N, where N is the slot count. Example: slots 1, 2, 4 give N
            // = 3, and {1,2,3} differs from {1,2,4}. Slots 1, 1, 2 give {1,2} against {1,2,3}, so
            // duplicates fail here too.
            if (!Enumerable.Range(1, stylePack.Slots.Count).ToHashSet().SetEquals(stylePack.Slots.Select(item => item.Slot)))
                diagnostics.Add(CreateDiagnostic("slot-sequence-invalid", $"stylePack '{stylePack.StyleKey}' must declare slots 1 through {stylePack.Slots.Count} exactly once."));
        }

        return diagnostics;
    }

    /// <summary>
    /// Adds DLC diagnostics into the caller's list. With no dlcCompatibility block it reports only
    /// that. Otherwise the id, collection name and content schema are each checked independently,
    /// and a blank runtime value is reported as missing rather than as a mismatch.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    private void ValidateDlcCompatibility(
        HeroAvatarPluginSource source,
        HeroAvatarPluginManifest manifest,
        ICollection<HeroAvatarPluginDiagnostic> diagnostics)
    {
        if (manifest.DlcCompatibility is null)
        {
            diagnostics.Add(CreateDiagnostic("dlc-compatibility-missing", $"DLC plugin '{manifest.PluginId}' must declare dlcCompatibility."));
            return;
        }

        if (string.IsNullOrWhiteSpace(source.DlcId))
        {
            diagnostics.Add(CreateDiagnostic("dlc-id-missing", $"DLC plugin '{manifest.PluginId}' is missing owning dlcId metadata from the runtime."));
        }
        else if (!string.Equals(manifest.DlcCompatibility.RequiredDlcId, source.DlcId, StringComparison.OrdinalIgnoreCase))
        {
            diagnostics.Add(CreateDiagnostic(
                "dlc-id-mismatch",
                $"Plugin '{manifest.PluginId}' expects owning DLC '{manifest.DlcCompatibility.RequiredDlcId}', but runtime resolved '{source.DlcId}'."));
        }

        // The collection name is compared with the configured option, not with anything on the
        // source.
        if (!string.Equals(
            manifest.DlcCompatibility.RequiredCollectionName,
            _options.DlcContentCollectionName,
            StringComparison.OrdinalIgnoreCase))
        {
            diagnostics.Add(CreateDiagnostic(
                "dlc-collection-name-mismatch",
                $"Plugin '{manifest.PluginId}' must declare dlcCompatibility.requiredCollectionName " +
                $"'{_options.DlcContentCollectionName}'."));
        }

        if (string.IsNullOrWhiteSpace(source.DlcContentSchemaVersion))
        {
            diagnostics.Add(CreateDiagnostic("dlc-content-schema-version-missing", $"DLC plugin '{manifest.PluginId}' is missing content schema metadata."));
        }
        else if (!string.Equals(manifest.DlcCompatibility.RequiredSchemaVersion, source.DlcContentSchemaVersion, StringComparison.OrdinalIgnoreCase))
        {
            diagnostics.Add(CreateDiagnostic(
                "dlc-content-schema-version-mismatch",
                $"Plugin '{manifest.PluginId}' requires content schema '{manifest.DlcCompatibility.RequiredSchemaVersion}', but runtime resolved '{source.DlcContentSchemaVersion}'."));
        }

        // A blank minDlcVersion means no version constraint. Otherwise both versions are parsed
        // leniently. If the runtime version is blank or either parse fails, one invalid-version
        // diagnostic is added instead of a comparison.
        if (!string.IsNullOrWhiteSpace(manifest.DlcCompatibility.MinDlcVersion))
        {
            // Only the version comparison is skipped here, since the other DLC checks have already
            // run.
            if (string.Equals(source.DlcVersion?.Trim(), DevelopmentDlcVersion, StringComparison.OrdinalIgnoreCase))
                return;

            if (string.IsNullOrWhiteSpace(source.DlcVersion) ||
                !SemVersion.TryParse(source.DlcVersion.Trim(), SemVersionStyles.Any, out SemVersion? currentVersion) ||
                !SemVersion.TryParse(manifest.DlcCompatibility.MinDlcVersion.Trim(), SemVersionStyles.Any, out SemVersion? requiredVersion))
            {
                diagnostics.Add(CreateDiagnostic("dlc-version-invalid", $"Plugin '{manifest.PluginId}' requires semantic DLC version metadata for compatibility checks."));
                return;
            }

            // Fails when the minimum has higher SemVer precedence than the runtime version.
            // Example: min 1.2.0 against 1.1.5 is greater, so the plugin is incompatible. Against
            // 1.2.0 the two compare equal and it passes. Against 1.2.0-beta the prerelease ranks
            // lower, so it fails.
            if (requiredVersion.ComparePrecedenceTo(currentVersion) > 0)
            {
                diagnostics.Add(CreateDiagnostic(
                    "dlc-version-incompatible",
                    $"Plugin '{manifest.PluginId}' requires DLC version {requiredVersion}, but runtime resolved {currentVersion}."));
            }
        }
    }

    private static HeroAvatarPluginDiagnostic CreateDiagnostic(string code, string message)
        => new()
        {
            Code = code,
            Message = message
        };

    /// <summary>
    /// Only keys 64, 128 and 512 with non-blank paths survive. Backslashes become forward slashes
    /// and leading slashes are dropped, and AssetFile fills 512 only when the dictionary had no
    /// usable 512 entry. Example: {64: "/a.avif", 256: "b.avif"} with AssetFile "c.avif" becomes
    /// {64: "a.avif", 512: "c.avif"}.
    /// </summary>
    private static Dictionary<int, string> NormalizeAssetFilesBySize(HeroAvatarSlotManifest slot)
    {
        var assetFilesBySize = new Dictionary<int, string>();
        foreach ((int size, string assetFile) in slot.AssetFilesBySize)
        {
            if (NormalizedSizes.Contains(size) && !string.IsNullOrWhiteSpace(assetFile))
                assetFilesBySize[size] = assetFile.Replace('\\', '/').TrimStart('/');
        }

        if (!string.IsNullOrWhiteSpace(slot.AssetFile) && !assetFilesBySize.ContainsKey(512))
            assetFilesBySize[512] = slot.AssetFile.Replace('\\', '/').TrimStart('/');

        return assetFilesBySize;
    }

    /// <summary>
    /// Resolves the path under "&lt;PluginRootPath&gt;/assets". It returns true only when the full
    /// path still begins with that assets root, ignoring case, and the file exists. Any exception
    /// during resolution gives false, which Validate reports as asset-file-not-found.
    /// </summary>
    private static bool AssetFileExists(HeroAvatarPluginSource source, string assetFile)
    {
        if (string.IsNullOrWhiteSpace(source.PluginRootPath))
            return false;

        try
        {
            string assetRoot = Path.GetFullPath(Path.Combine(source.PluginRootPath, "assets"));
            string resolvedPath = Path.GetFullPath(Path.Combine(
                source.PluginRootPath,
                "assets",
                assetFile.Replace('/', Path.DirectorySeparatorChar)));

            return resolvedPath.StartsWith(assetRoot, StringComparison.OrdinalIgnoreCase)
                && File.Exists(resolvedPath);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Rejects blank paths, paths that start with "/" once backslashes become slashes, any
    /// containing "../", and anything the platform treats as rooted. Surrounding whitespace is
    /// trimmed before these checks.
    /// </summary>
    private static bool IsSafeRelativeAssetPath(string assetFile)
    {
        if (string.IsNullOrWhiteSpace(assetFile))
            return false;

        string normalized = assetFile.Replace('\\', '/').Trim();
        if (normalized.StartsWith("/", StringComparison.Ordinal) || normalized.Contains("../", StringComparison.Ordinal))
            return false;

        return !Path.IsPathRooted(normalized);
    }
}
