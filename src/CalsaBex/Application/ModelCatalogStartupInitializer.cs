/*
 * Publishes a model catalog snapshot to the provider once per call to `InitializeAsync`. It tries
 * the remote URL under a timeout first, then the bundled file, recording why each step failed. On
 * success, `Publish` stamps the snapshot with its source, staleness, error and load time. If
 * neither source yields a catalog, the provider's current snapshot is marked stale and given the
 * error.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application;

/// <summary>
/// Loads the model catalog into <see cref="IModelCatalogProvider"/> at startup: the remote index
/// first (within its timeout), else the bundled snapshot, else the fallback snapshot is kept with
/// the error that stopped both.
/// </summary>
public sealed class ModelCatalogStartupInitializer
{
    /// <summary>
    /// Web defaults read camelCase JSON with case-insensitive property names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IModelCatalogProvider _provider;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<ModelCatalogOptions> _options;
    private readonly ILogger<ModelCatalogStartupInitializer> _logger;

    public ModelCatalogStartupInitializer(
        IModelCatalogProvider provider,
        IHttpClientFactory httpClientFactory,
        IOptions<ModelCatalogOptions> options,
        ILogger<ModelCatalogStartupInitializer> logger)
    {
        _provider = provider;
        _httpClientFactory = httpClientFactory;
        _options = options;
        _logger = logger;
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        var options = _options.Value;
        string? remoteError = null;
        // A blank URL skips the remote step entirely, and `remoteError` stays null.
        if (!string.IsNullOrWhiteSpace(options.RemoteCatalogUrl))
        {
            try
            {
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The linked source ends the remote step on either the timeout or a caller
                // cancellation. The timeout is clamped to at least one second.
                timeout.CancelAfter(TimeSpan.FromSeconds(Math.Max(1, options.RemoteTimeoutSeconds)));
                var client = _httpClientFactory.CreateClient();
                await using var stream = await client.GetStreamAsync(options.RemoteCatalogUrl, timeout.Token);
                var remote = await JsonSerializer.DeserializeAsync<ModelCatalogRuntimeSnapshot>(stream, JsonOptions, timeout.Token);
                if (remote is not null)
                {
                    Publish(remote, "remote", isStale: false, lastError: null);
                    return;
                }

                // A body that deserialises to null (JSON null) falls through to the bundled file,
                // carrying this message.
                remoteError = "The remote model catalog was empty.";
            }
            catch (Exception ex) when (ex is HttpRequestException or JsonException or OperationCanceledException && !cancellationToken.IsCancellationRequested)
            {
                // The filter applies to all three exception types: each is caught only while the
                // caller has not cancelled. A timeout therefore falls through to the bundled file,
                // but a caller's cancellation propagates.
                remoteError = ex.Message;
                _logger.LogWarning(ex, "Failed to load the remote model catalog from {Url}", options.RemoteCatalogUrl);
            }
        }

        // A relative path is resolved against the application base directory, not the current
        // directory.
        var bundledPath = Path.IsPathRooted(options.BundledSnapshotPath)
            ? options.BundledSnapshotPath
            : Path.Combine(AppContext.BaseDirectory, options.BundledSnapshotPath);
        // A missing file skips straight to the fallback, keeping any remote error.
        if (File.Exists(bundledPath))
        {
            try
            {
                await using var stream = File.OpenRead(bundledPath);
                var bundled = await JsonSerializer.DeserializeAsync<ModelCatalogRuntimeSnapshot>(stream, JsonOptions, cancellationToken);
                if (bundled is not null)
                {
                    Publish(bundled, "bundled", isStale: true, remoteError);
                    return;
                }
            }
            catch (JsonException ex)
            {
                // Only JSON errors are caught here, and this message replaces the remote error.
                // File I/O errors propagate.
                _logger.LogWarning(ex, "Failed to read the bundled model catalog at {Path}", bundledPath);
                remoteError = ex.Message;
            }
        }

        var fallback = _provider.GetSnapshot();
        // The remote or bundled error wins over the path message. With no URL configured and no
        // file present, the error reads "No model catalog could be loaded from '<path>'". The
        // provider's current snapshot object is changed in place and then set again.
        fallback.LastError = remoteError ?? $"No model catalog could be loaded from '{bundledPath}'.";
        fallback.IsStale = true;
        _provider.SetSnapshot(fallback);
        _logger.LogWarning("Model catalog stays on its fallback snapshot: {Error}", fallback.LastError);
    }

    /// <summary>
    /// A remote catalog is published as fresh with no error. A bundled one is published as stale,
    /// with the remote error attached so callers can see why.
    /// </summary>
    private void Publish(ModelCatalogRuntimeSnapshot snapshot, string source, bool isStale, string? lastError)
    {
        snapshot.Source = source;
        snapshot.IsStale = isStale;
        snapshot.LastError = lastError;
        snapshot.LoadedAt = DateTimeOffset.UtcNow;
        // A null item list becomes empty, so the count logged below is always available.
        snapshot.Items ??= [];
        _provider.SetSnapshot(snapshot);
        _logger.LogInformation(
            "Loaded {Count} models from the {Source} model catalog (version {Version})",
            snapshot.Items.Count,
            source,
            snapshot.Version);
    }
}
