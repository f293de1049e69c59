/*
 * Answers release-channel queries from a version index that is fetched over HTTP on every call,
 * with nothing cached between calls. Each public query gets the index through
 * GetVersionIndexAsync, picks a channel's ordered list of version strings with GetChannelVersions,
 * and matches those strings to entries in the index's Versions array. An unreachable or unparsable
 * index is logged and becomes null, an empty list or false instead of an exception. Ordering
 * checks use a local comparer: numeric dotted main parts first, then stable above prerelease, then
 * prerelease identifiers.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using System.Text.Json;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Represents the channel version service responsible for channel-based version queries.
/// </summary>
[AutoConstructor]
public partial class ChannelVersionService : ApplicationService, IChannelVersionService
{
    private readonly ILogger<ChannelVersionService> _logger;
    private readonly IOptions<VersionIndexOptions> _options;

    /// <summary>
    /// Gets the latest version in a specified channel.
    /// </summary>
    public async Task<ChannelVersionDto?> GetLatestVersionAsync(string channel)
    {
        if (string.IsNullOrWhiteSpace(channel))
        {
            throw new BusinessException("Channel name cannot be empty");
        }

        var index = await GetVersionIndexAsync();
        // A null index stands for a missing URL, a failed request and bad JSON alike;
        // GetVersionIndexAsync has already logged which one it was.
        if (index?.Channels == null)
        {
            _logger.LogWarning("Version index or channels not available");
            return null;
        }

        var channelVersions = GetChannelVersions(index.Channels, channel);
        if (channelVersions == null || channelVersions.Count == 0)
        {
            _logger.LogWarning("Channel '{Channel}' not found or empty", channel);
            return null;
        }

        // Get the first version in the channel (the latest)
        var latestVersionString = channelVersions[0];

        // Find the version details
        var versionEntry = index.Versions.FirstOrDefault(v => v.Version == latestVersionString);
        // This happens when the channel lists a string that the Versions array lacks. The lookup
        // is an exact, case-sensitive match, so a channel entry "v2.0.0" does not find an entry
        // whose Version is "2.0.0".
        if (versionEntry == null)
        {
            _logger.LogWarning("Version {Version} found in channel but not in versions array", latestVersionString);
            return null;
        }

        // Position 0 marks the newest entry, matching the numbering in GetAllVersionsAsync.
        return MapToChannelVersionDto(versionEntry, channel, position: 0);
    }

    /// <summary>
    /// Gets all versions in a specified channel.
    /// </summary>
    public async Task<List<ChannelVersionDto>> GetAllVersionsAsync(string channel)
    {
        if (string.IsNullOrWhiteSpace(channel))
        {
            throw new BusinessException("Channel name cannot be empty");
        }

        var index = await GetVersionIndexAsync();
        if (index?.Channels == null)
        {
            _logger.LogWarning("Version index or channels not available");
            return [];
        }

        var channelVersions = GetChannelVersions(index.Channels, channel);
        if (channelVersions == null || channelVersions.Count == 0)
        {
            _logger.LogWarning("Channel '{Channel}' not found or empty", channel);
            return [];
        }

        var result = new List<ChannelVersionDto>();
        // Position is the index in the channel list, not in the result, so skipped entries leave
        // gaps: if entry 1 of three is missing, the results carry positions 0 and 2.
        for (var i = 0; i < channelVersions.Count; i++)
        {
            var versionString = channelVersions[i];
            var versionEntry = index.Versions.FirstOrDefault(v => v.Version == versionString);
            if (versionEntry != null)
            {
                result.Add(MapToChannelVersionDto(versionEntry, channel, position: i));
            }
            else
            {
                _logger.LogWarning("Version {Version} found in channel but not in versions array", versionString);
            }
        }

        return result;
    }

    /// <summary>
    /// Validates channel ordering integrity.
    /// </summary>
    public async Task<bool> ValidateChannelOrderingAsync(string channel)
    {
        if (string.IsNullOrWhiteSpace(channel))
        {
            return false;
        }

        var index = await GetVersionIndexAsync();
        if (index?.Channels == null)
        {
            return false;
        }

        var channelVersions = GetChannelVersions(index.Channels, channel);
        // An unknown channel name also reaches this branch, because GetChannelVersions returns
        // null for it, so it also counts as valid.
        if (channelVersions == null || channelVersions.Count == 0)
        {
            return true; // Empty channel is valid
        }

        // Check that versions are ordered from newest to oldest
        // Each version should be greater than or equal to the next one
        for (var i = 0; i < channelVersions.Count - 1; i++)
        {
            var current = channelVersions[i];
            var next = channelVersions[i + 1];

            // The first out-of-order pair ends the check. For example, ["2.0.0", "2.1.0"] fails at
            // index 0 and no further pairs are examined.
            if (!IsVersionNewerOrEqual(current, next))
            {
                _logger.LogWarning(
                    "Channel '{Channel}' has invalid ordering: {Current} should be newer than {Next}",
                    channel, current, next);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Gets all available channels.
    /// </summary>
    public async Task<List<string>> GetAvailableChannelsAsync()
    {
        var index = await GetVersionIndexAsync();
        if (index?.Channels == null)
        {
            return [];
        }

        // Built-in channels come first in the fixed order stable, beta, preview, and only when
        // they hold at least one version; custom channels follow in the dictionary's enumeration
        // order under the same non-empty rule.
        var channels = new List<string>();

        if (index.Channels.Stable is { Count: > 0 })
        {
            channels.Add("stable");
        }

        if (index.Channels.Beta is { Count: > 0 })
        {
            channels.Add("beta");
        }

        if (index.Channels.Preview is { Count: > 0 })
        {
            channels.Add("preview");
        }

        // Add custom channels
        if (index.Channels.Custom != null)
        {
            foreach (var customChannel in index.Channels.Custom)
            {
                if (customChannel.Value is { Count: > 0 })
                {
                    channels.Add(customChannel.Key);
                }
            }
        }

        return channels;
    }

    /// <summary>
    /// Fetches and parses the version index from the registry.
    /// </summary>
    public async Task<VersionIndexDto?> GetVersionIndexAsync()
    {
        try
        {
            var indexUrl = _options.Value.IndexUrl;
            if (string.IsNullOrWhiteSpace(indexUrl))
            {
                _logger.LogWarning("Version index URL not configured");
                return null;
            }

            // A new client is created on each call, and the no-cache header asks caches along the
            // way to revalidate, so each query reads the index again.
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            httpClient.DefaultRequestHeaders.Add("Cache-Control", "no-cache");

            var response = await httpClient.GetAsync(indexUrl);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Failed to fetch version index: {StatusCode}", response.StatusCode);
                return null;
            }

            var json = await response.Content.ReadAsStringAsync();

            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Case-insensitive matching lets camelCase JSON bind to the DTO's PascalCase
            // properties; Deserialize returns null for a JSON document that is a literal null.
            return JsonSerializer.Deserialize<VersionIndexDto>(json, options);
        }
        catch (Exception ex)
        {
            // Any exception, including network failures and malformed JSON, is logged and becomes
            // null, so callers never receive it.
            _logger.LogError(ex, "Error fetching version index");
            return null;
        }
    }

    private static List<string>? GetChannelVersions(ChannelsDto channels, string channel)
    {
        // Built-in names match case-insensitively, so "Beta" selects Beta. Any other name is
        // looked up in Custom with its original casing, and a missing Custom map or key gives
        // null.
        return channel.ToLowerInvariant() switch
        {
            "stable" => channels.Stable,
            "beta" => channels.Beta,
            "preview" => channels.Preview,
            _ => channels.Custom?.TryGetValue(channel, out var customVersions) == true
                ? customVersions
                : null
        };
    }

    private static ChannelVersionDto MapToChannelVersionDto(VersionIndexEntryDto entry, string channel, int position)
    {
        return new ChannelVersionDto
        {
            Version = entry.Version,
            Channel = channel,
            Files = entry.Files,
            Assets = entry.Assets,
            Position = position
        };
    }

    /// <summary>
    /// Returns true when version1 is the same as or newer than version2. For "v1.10.0" against
    /// "1.9.3", the main parts compare 1=1 and then 10&gt;9, so the result is true. Equal versions
    /// such as "1.2" and "1.2.0" also return true.
    /// </summary>
    private static bool IsVersionNewerOrEqual(string version1, string version2)
    {
        // Strip 'v' prefix if present
        version1 = version1.TrimStart('v');
        // TrimStart removes every leading 'v', so "vv1.0" also becomes "1.0".
        version2 = version2.TrimStart('v');

        var (v1Main, v1Prerelease) = SplitVersion(version1);
        var (v2Main, v2Prerelease) = SplitVersion(version2);

        // Compare main version parts
        var mainComparison = CompareVersionParts(v1Main, v2Main);
        if (mainComparison != 0)
        {
            return mainComparison > 0;
        }

        // If main versions are equal, compare prereleases
        // Stable (null/empty) is newer than any prerelease
        if (string.IsNullOrEmpty(v1Prerelease) && !string.IsNullOrEmpty(v2Prerelease))
        {
            return true;
        }

        if (!string.IsNullOrEmpty(v1Prerelease) && string.IsNullOrEmpty(v2Prerelease))
        {
            return false;
        }

        // Both have prerelease or both are stable - compare prerelease strings
        if (string.IsNullOrEmpty(v1Prerelease) && string.IsNullOrEmpty(v2Prerelease))
        {
            return true;
        }

        // Compare prerelease identifiers (e.g., alpha.1 > alpha.0, rc.2 > rc.1)
        return ComparePrereleaseIdentifiers(v1Prerelease, v2Prerelease) >= 0;
    }

    /// <summary>
    /// Splits at the first dash only when that dash is not the first character. "1.2.0-rc.1" gives
    /// ("1.2.0", "rc.1"), while "-rc" stays whole with an empty prerelease.
    /// </summary>
    private static (string main, string prerelease) SplitVersion(string version)
    {
        var dashIndex = version.IndexOf('-');
        if (dashIndex > 0)
        {
            return (version[..dashIndex], version[(dashIndex + 1)..]);
        }

        return (version, string.Empty);
    }

    /// <summary>
    /// Compares dot-separated parts numerically and pads the shorter side with zeros. A part that
    /// does not parse as an int, such as "x" or a value too large for int, also counts as 0, so
    /// "1.x" equals "1.0".
    /// </summary>
    private static int CompareVersionParts(string a, string b)
    {
        var aParts = a.Split('.');
        var bParts = b.Split('.');

        var maxLength = Math.Max(aParts.Length, bParts.Length);

        for (var i = 0; i < maxLength; i++)
        {
            var aValue = i < aParts.Length && int.TryParse(aParts[i], out var aNumber) ? aNumber : 0;
            var bValue = i < bParts.Length && int.TryParse(bParts[i], out var bNumber) ? bNumber : 0;

            var comparison = aValue.CompareTo(bValue);
            if (comparison != 0)
            {
                return comparison;
            }
        }

        return 0;
    }

    /// <summary>
    /// Compares prerelease identifiers (e.g., alpha.1 vs alpha.2, rc.2 vs rc.1).
    /// Numeric identifiers are compared numerically, non-numeric are compared lexicographically.
    /// </summary>
    private static int ComparePrereleaseIdentifiers(string a, string b)
    {
        var aParts = a.Split('.');
        var bParts = b.Split('.');

        var maxLength = Math.Max(aParts.Length, bParts.Length);

        for (var i = 0; i < maxLength; i++)
        {
            // Identifier absent → shorter version is lower precedence
            // e.g. rc.1 < rc.1.2, alpha < alpha.1
            if (i >= aParts.Length)
            {
                return -1;
            }

            if (i >= bParts.Length)
            {
                return 1;
            }

            var aIdentifier = aParts[i];
            var bIdentifier = bParts[i];

            var aIsNumeric = int.TryParse(aIdentifier, out var aNum);
            var bIsNumeric = int.TryParse(bIdentifier, out var bNum);

            // Per SemVer spec: numeric identifiers always have lower precedence than non-numeric
            if (aIsNumeric && !bIsNumeric)
            {
                return -1;
            }

            if (!aIsNumeric && bIsNumeric)
            {
                return 1;
            }

            if (aIsNumeric && bIsNumeric)
            {
                // Numeric identifiers compare by value, so rc.10 ranks above rc.2, the reverse of
                // a string comparison.
                var comparison = aNum.CompareTo(bNum);
                if (comparison != 0)
                {
                    return comparison;
                }
            }
            else
            {
                // Non-numeric identifiers compare by ordinal character codes, so uppercase sorts
                // before lowercase: "RC" is lower than "alpha".
                var comparison = string.CompareOrdinal(aIdentifier, bIdentifier);
                if (comparison != 0)
                {
                    return comparison;
                }
            }
        }

        return 0;
    }
}
