/*
 * Runs "opencode models" and stores the parsed model list in the system configuration grain.
 * `RefreshAsync` reads the previous snapshot, resolves the executable, runs it under a timeout,
 * then always writes a new snapshot. On failure that snapshot carries the previous entries forward
 * marked stale, along with the error. `ParseModels` keeps only distinct "provider/model" lines.
 * Refreshes are serialised by a single-entry gate.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Process;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

/// <summary>
/// Refreshes the cached OpenCode model catalog from "opencode models" (one provider/model id a
/// line) into the system configuration grain. A failed refresh keeps the previous entries and
/// marks them stale with the error.
/// </summary>
public sealed class OpenCodeModelCatalogRefreshService
{
    /// <summary>
    /// Stored as `Source` on every snapshot, whether the refresh succeeded or failed.
    /// </summary>
    private const string SourceLabel = "opencode models";

    private readonly IGrainFactory _grainFactory;
    private readonly IOptions<OpenCodeSettings> _settings;
    private readonly CliExecutableResolver _executableResolver;
    private readonly CliProcessManager _processManager;
    private readonly ILogger<OpenCodeModelCatalogRefreshService> _logger;
    /// <summary>
    /// Keeps two refreshes from interleaving their read-then-write of the grain. The wait honours
    /// the caller's token.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public OpenCodeModelCatalogRefreshService(
        IGrainFactory grainFactory,
        IOptions<OpenCodeSettings> settings,
        CliExecutableResolver executableResolver,
        CliProcessManager processManager,
        ILogger<OpenCodeModelCatalogRefreshService> logger)
    {
        _grainFactory = grainFactory;
        _settings = settings;
        _executableResolver = executableResolver;
        _processManager = processManager;
        _logger = logger;
    }

    public async Task<OpenCodeModelCatalogSnapshot> RefreshAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var grain = _grainFactory.GetSystemConfigurationGrain();
            // Read first, so a failed refresh can carry the earlier entries and last success time
            // forward.
            var previous = await grain.GetOpenCodeModelCatalogAsync();
            var settings = _settings.Value;
            var attemptedAt = DateTimeOffset.UtcNow;
            // The duration covers executable resolution, the process run and parsing.
            var stopwatch = Stopwatch.StartNew();
            string? error;
            List<OpenCodeModelCatalogEntrySnapshot>? entries = null;
            var executable = string.IsNullOrWhiteSpace(settings.ExecutablePath) ? "opencode" : settings.ExecutablePath.Trim();
            // A blank `ExecutablePath` means "opencode". A rooted path is used as given; any other
            // name goes through the resolver, and a null result skips running the process.
            var executablePath = Path.IsPathRooted(executable) ? executable : _executableResolver.ResolveExecutablePath(executable);
            if (executablePath is null)
            {
                error = $"The OpenCode executable '{executable}' was not found.";
            }
            else
            {
                // The timeout is clamped to at least one second.
                var result = await _processManager.RunAsync(
                    executablePath,
                    ["models"],
                    null,
                    TimeSpan.FromSeconds(Math.Max(1, settings.ModelCatalogRefreshTimeoutSeconds)),
                    cancellationToken);
                if (result.Succeeded)
                {
                    // Output with no model lines yields an empty list. That still counts as
                    // success and replaces the previous entries.
                    entries = ParseModels(result.StandardOutput);
                    error = null;
                }
                else
                {
                    // The launch error takes precedence, then the timeout, then the exit code with
                    // trimmed stderr.
                    error = result.LaunchError
                        ?? (result.TimedOut ? "'opencode models' timed out." : $"'opencode models' exited with {result.ExitCode}: {result.StandardError.Trim()}");
                }
            }

            // If 40 entries were last refreshed at T0 and the run at T1 fails, the snapshot keeps
            // those 40 entries with `LastSuccessfulRefreshAt` T0, `IsStale` true and the error
            // set. A success at T1 sets both timestamps to T1, `IsStale` false and the error null.
            var snapshot = new OpenCodeModelCatalogSnapshot
            {
                Entries = entries ?? previous.Entries,
                LastAttemptedAt = attemptedAt,
                LastSuccessfulRefreshAt = entries is null ? previous.LastSuccessfulRefreshAt : attemptedAt,
                IsStale = entries is null,
                Source = SourceLabel,
                LastError = error,
                RefreshDurationMs = (int)stopwatch.ElapsedMilliseconds
            };
            // Written on failure as well, so the attempt time and error are recorded.
            await grain.SetOpenCodeModelCatalogAsync(snapshot);
            if (error is null)
            {
                _logger.LogInformation("Refreshed the OpenCode model catalog: {Count} models.", snapshot.Entries.Count);
            }
            else
            {
                _logger.LogWarning("OpenCode model catalog refresh failed; keeping {Count} cached models. {Error}", snapshot.Entries.Count, error);
            }

            return snapshot;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Lines are split on '\n', and trimming removes '\r'. Only the first slash splits, so
    /// "prov/model-a" gives "prov" and "model-a", while "a/b/c" gives "a" and "b/c".
    /// </summary>
    internal static List<OpenCodeModelCatalogEntrySnapshot> ParseModels(string output)
    {
        var entries = new List<OpenCodeModelCatalogEntrySnapshot>();
        // Ordinal comparison treats "Prov/M" and "prov/m" as distinct. For exact duplicates, the
        // first occurrence is kept.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var rawLine in output.Split('\n'))
        {
            var line = rawLine.Trim();
            var slash = line.IndexOf('/');
            // Only "provider/model" lines are models; anything else (banners, warnings) is skipped.
            if (slash <= 0 || slash == line.Length - 1 || line.Contains(' ') || !seen.Add(line))
            {
                continue;
            }

            entries.Add(new OpenCodeModelCatalogEntrySnapshot
            {
                ProviderId = line[..slash],
                ModelId = line[(slash + 1)..],
                QualifiedModelId = line
            });
        }

        return entries;
    }
}
