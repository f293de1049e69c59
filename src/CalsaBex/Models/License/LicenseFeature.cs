/*
 * Models what a license grants and how its key looks. LicenseFeatures holds Feature records built
 * from flag strings, and AddFeature and RemoveFeature return new records through `with` instead of
 * editing the current list. Feature.FromFlag derives a display name, a description and a free or
 * pro version from the flag text. LicenseKey checks a key of eight dash-separated groups of four
 * hex characters, stores it uppercased and can produce a shortened masked form. FreeTier and
 * ProfessionalTier build a fresh set on every access.
 */
namespace CalsaBex.Models.License;

public record LicenseFeatures
{
    private readonly List<Feature> _features = new();

    public List<Feature> Features
    {
        get => _features;
        init => _features = value;
    }

    public LicenseFeatures()
    {
    }

    public LicenseFeatures(List<string> featureFlags)
    {
        Features = featureFlags.Select(f => Feature.FromFlag(f)).ToList();
    }

    public bool HasFeature(string featureKey)
    {
        // Matching ignores case, so "Proposals" finds a "proposals" feature; an empty set always
        // gives false.
        return Features.Any(f => f.Key.Equals(featureKey, StringComparison.OrdinalIgnoreCase));
    }

    public List<string> GetFeatureFlags()
    {
        return Features.Select(f => f.Key).ToList();
    }

    public LicenseFeatures AddFeature(Feature feature)
    {
        // The copy keeps this record's list unchanged; duplicate keys are not checked, so adding
        // an existing key gives two entries.
        var newFeatures = new List<Feature>(Features) { feature };
        return this with { Features = newFeatures };
    }

    public LicenseFeatures RemoveFeature(string featureKey)
    {
        // Drops every entry whose key matches, ignoring case, not just the first; an unknown key
        // yields a copy with the same entries.
        var newFeatures = Features
            .Where(f => !f.Key.Equals(featureKey, StringComparison.OrdinalIgnoreCase))
            .ToList();
        return this with { Features = newFeatures };
    }

    public static LicenseFeatures FreeTier => new LicenseFeatures(new List<string>
    {
        "basic_sessions",
        "max_sessions_free",
        "proposals",
        "statistics",
        "achievements"
    });

    public static LicenseFeatures ProfessionalTier => new LicenseFeatures(new List<string>
    {
        "basic_sessions",
        "max_sessions_pro",
        "proposals",
        "statistics",
        "achievements",
        "priority_support",
        "advanced_analytics"
    });
}

public record Feature
{
    private readonly string _key = string.Empty;
    private readonly string _name = string.Empty;
    private readonly string _description = string.Empty;
    private readonly string _version = "free";

    public string Key
    {
        get => _key;
        init => _key = value;
    }

    public string Name
    {
        get => _name;
        init => _name = value;
    }

    public string Description
    {
        get => _description;
        init => _description = value;
    }

    public string Version
    {
        get => _version;
        init => _version = value;
    }

    public static Feature FromFlag(string flag)
    {
        return new Feature
        {
            Key = flag,
            Name = FormatFeatureName(flag),
            Description = $"Feature: {flag}",
            Version = flag.Contains("pro") ? "pro" : "free"
        };
    }

    private static string FormatFeatureName(string flag)
    {
        // Example: "priority_support" becomes "Priority Support". Each part between underscores
        // must be non-empty, since its first character is read.
        return flag.Replace('_', ' ').Split(' ').Select(word =>
        {
            char first = char.ToUpper(word[0]);
            return first + word.Substring(1);
        }).Aggregate((a, b) => a + " " + b);
    }
}

public record LicenseKey
{
    private readonly string _value;

    public string Value => _value;

    public LicenseKey(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException("License key cannot be empty", nameof(value));

        // The pattern runs on the untrimmed input, so leading or trailing spaces fail here before
        // Trim is reached; either letter case passes and is stored uppercase.
        if (!IsValidFormat(value))
            throw new ArgumentException("Invalid license key format", nameof(value));

        _value = value.Trim().ToUpperInvariant();
    }

    private static bool IsValidFormat(string key)
    {
        // Eight groups of four hex characters joined by seven dashes, 39 characters in all.
        string pattern = @"^[A-F0-9]{4}-[A-F0-9]{4}-[A-F0-9]{4}-[A-F0-9]{4}-[A-F0-9]{4}-[A-F0-9]{4}-[A-F0-9]{4}-[A-F0-9]{4}$";
        return System.Text.RegularExpressions.Regex.IsMatch(key, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    public string Mask()
    {
        if (Value.Length < 8)
            return "****";

        // Example: a key starting "ABCD" and ending "1234" masks to "ABCD...1234".
        string prefix = Value.Substring(0, 4);
        string suffix = Value.Substring(Value.Length - 4);
        return $"{prefix}...{suffix}";
    }

    /// <summary>
    /// Lets a key go where a string is expected; the explicit reverse runs the constructor's checks
    /// and can throw ArgumentException.
    /// </summary>
    public static implicit operator string(LicenseKey key) => key.Value;

    public static explicit operator LicenseKey(string value) => new(value);
}
