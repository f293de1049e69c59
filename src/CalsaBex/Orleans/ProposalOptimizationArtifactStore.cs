/*
 * Writes one proposal optimization bundle result (the session id, capture time, correlation id,
 * request and response) as indented JSON, and returns the written file's path. The file goes under
 * a data path obtained from the save-migration layout. Each session gets its own folder, and
 * inside it a subfolder named from the capture time in second resolution plus a suffix built from
 * the correlation id.
 */
using Microsoft.Extensions.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.SaveMigration;
using CalsaBex.Models;
using System.Text.Json;

namespace CalsaBex.Orleans;

public sealed class ProposalOptimizationArtifactStore
{
    /// <summary>
    /// These characters, along with control characters, are replaced in the suffix, and each run of
    /// them becomes one hyphen.
    /// </summary>
    private static readonly HashSet<char> InvalidArtifactSuffixChars =
    [
        '<', '>', ':', '"', '/', '\\', '|', '?', '*',
    ];

    private readonly IConfiguration _configuration;

    public ProposalOptimizationArtifactStore(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public async Task<string> PersistAsync(
        SessionId sessionId,
        ProposalOptimizationBundleRequestDto request,
        ProposalOptimizationBundleResponseDto response,
        CancellationToken cancellationToken = default)
    {
        var rootDirectory = ResolveRootDirectory();
        var artifactDirectorySuffix = BuildArtifactDirectorySuffix(response.CorrelationId);
        // A default generation time falls back to the current UTC time. Two captures in the same
        // second with the same suffix share a folder, and the later write replaces
        // bundle-result.json.
        var capturedAtUtc = response.Summary.GeneratedAtUtc == default
            ? DateTime.UtcNow
            : response.Summary.GeneratedAtUtc;
        var sessionDirectory = Path.Combine(
            rootDirectory,
            sessionId.Value.ToString(),
            $"{capturedAtUtc:yyyyMMddHHmmss}-{artifactDirectorySuffix}");
        Directory.CreateDirectory(sessionDirectory);

        var filePath = Path.Combine(sessionDirectory, "bundle-result.json");
        var payload = new
        {
            sessionId = sessionId.Value,
            capturedAtUtc,
            correlationId = response.CorrelationId,
            request,
            response,
        };

        await File.WriteAllTextAsync(
            filePath,
            JsonSerializer.Serialize(payload, new JsonSerializerOptions
            {
                WriteIndented = true,
            }),
            cancellationToken);

        return filePath;
    }

    private static string BuildArtifactDirectorySuffix(string? correlationId)
    {
        if (string.IsNullOrWhiteSpace(correlationId))
        {
            // A blank id gets a 32-hex-digit GUID, so each such capture gets its own folder.
            return Guid.NewGuid().ToString("N");
        }

        var normalized = correlationId.Trim();
        var builder = new System.Text.StringBuilder(normalized.Length);
        var previousWasReplacement = false;

        // For example, " run:a<>b " trims to "run:a<>b" and becomes "run-a-b", because ':' maps to
        // one hyphen and the run "<>" collapses into another.
        foreach (var ch in normalized)
        {
            if (char.IsControl(ch) || InvalidArtifactSuffixChars.Contains(ch))
            {
                if (!previousWasReplacement)
                {
                    builder.Append('-');
                    previousWasReplacement = true;
                }

                continue;
            }

            builder.Append(ch);
            previousWasReplacement = false;
        }

        // Leading and trailing spaces, dots and hyphens are stripped. For example, "..x--" becomes
        // "x", and "??" leaves nothing, which falls back to a GUID.
        var sanitized = builder.ToString().Trim(' ', '.', '-');
        return string.IsNullOrWhiteSpace(sanitized)
            ? Guid.NewGuid().ToString("N")
            : sanitized;
    }

    private string ResolveRootDirectory()
    {
        // Every call runs LegacySaveMigrationStartupTask.Run to get the layout, then asks it for
        // the proposal-optimization/sessions data path.
        return LegacySaveMigrationStartupTask.Run(_configuration, null).Layout.ResolveDataPath(
            "proposal-optimization",
            "sessions");
    }
}
