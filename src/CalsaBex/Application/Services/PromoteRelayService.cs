using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;

namespace CalsaBex.Application.Services;

/// <summary>
/// Relays the TallaTia promote payload from the public AI-Promote index.
///
/// The index is a remote dependency, so it is never fetched per request. A background
/// refresh keeps a built snapshot — TallaTia-only promotes with their images already
/// cached to disk — and the response is assembled from that snapshot: time window
/// filtered at read time, the promotes/contents join by id, locale resolution and
/// image URL rewriting.
///
/// When the index is unreachable the existing snapshot keeps serving, and a failed
/// refresh is retried on a later request once the failure backoff has elapsed.
/// </summary>
public sealed class PromoteRelayService : IPromoteRelayService
{
    // Platform name in promote.json marking an entry as targeting TallaTia.
    private const string TallatiaPlatform = "tallatia";

    // Prefix of the served promote image URL; the full URL is ImageUrlPrefix + image key.
    private const string ImageUrlPrefix = "/api/System/promotes/images/";

    // The image phase overlaps at most a couple of transfers rather than one request per promote.
    private const int ImageConcurrency = 2;

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<PromoteRelayService> _logger;
    private readonly TimeProvider _timeProvider;
    private readonly PromoteSnapshotStore _store;
    private readonly PromoteImageCache? _imageCache;
    private readonly Uri? _baseUri;
    private readonly TimeSpan _refreshInterval;
    private readonly TimeSpan _failureRetry;
    private readonly TimeSpan _requestTimeout;

    /// <summary>
    /// _gate guards _snapshot, _snapshotLoaded, _refreshTask and _lastFailureAt. No I/O runs under
    /// it except the one-time disk read in EnsureSnapshotLoaded.
    /// </summary>
    private readonly object _gate = new();
    private PromoteSnapshot? _snapshot;
    private bool _snapshotLoaded;
    private Task? _refreshTask;
    private DateTimeOffset? _lastFailureAt;

    public PromoteRelayService(
        IOptions<PromoteRelayOptions> options,
        IHttpClientFactory httpClientFactory,
        Microsoft.Extensions.Configuration.IConfiguration configuration,
        ILogger<PromoteRelayService> logger)
        : this(options.Value, httpClientFactory, PromoteSnapshotStore.ResolveDirectory(configuration), TimeProvider.System, logger)
    {
    }

    internal PromoteRelayService(
        PromoteRelayOptions options,
        IHttpClientFactory httpClientFactory,
        string cacheDirectory,
        TimeProvider timeProvider,
        ILogger<PromoteRelayService> logger)
    {
        ArgumentNullException.ThrowIfNull(options);

        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // The values are clamped: 0 or a negative refresh interval becomes 1 minute, a negative
        // failure retry becomes 0 (no backoff), and a timeout under 1 second becomes 1 second.
        _refreshInterval = TimeSpan.FromMinutes(Math.Max(1, options.RefreshIntervalMinutes));
        _failureRetry = TimeSpan.FromMinutes(Math.Max(0, options.FailureRetryMinutes));
        _requestTimeout = TimeSpan.FromSeconds(Math.Max(1, options.RequestTimeoutSeconds));

        // An invalid base URL disables the relay (promotes come back empty, no image cache)
        // rather than failing the service construction.
        _baseUri = ParseBaseUri(options.IndexBaseUrl);
        _store = new PromoteSnapshotStore(cacheDirectory, logger);
        if (_baseUri != null)
        {
            // The image cache exists only with a valid base URL, and GetImageAsync and BuildImage
            // return null without it.
            _imageCache = new PromoteImageCache(
                httpClientFactory, _store.ImagesDirectory, _baseUri, options.MaxImageBytes, _timeProvider, logger);
        }
    }

    /// <summary>The in-flight refresh, or null when none is running. Test synchronization.</summary>
    internal Task? CurrentRefreshTask
    {
        get
        {
            lock (_gate)
            {
                return _refreshTask;
            }
        }
    }

    /// <inheritdoc />
    public async Task<PromotesResponseDto> GetPromotesAsync(string? locale, CancellationToken cancellationToken = default)
    {
        var resolvedLocale = PromoteLocaleResolver.ResolveLocale(locale);
        var snapshot = await GetSnapshotAsync(cancellationToken);
        return BuildResponse(snapshot, resolvedLocale);
    }

    /// <inheritdoc />
    public Task<PromoteImageFile?> GetImageAsync(string key, CancellationToken cancellationToken = default)
    {
        // The key is checked before any snapshot lookup or disk path is built from it.
        if (!PromoteImageCache.IsValidKey(key) || _imageCache == null)
        {
            // A syntactically invalid key never leaves this method as an index or URL.
            return Task.FromResult<PromoteImageFile?>(null);
        }

        PromoteSnapshot? snapshot;
        lock (_gate)
        {
            EnsureSnapshotLoaded();
            snapshot = _snapshot;
        }

        // When several entries carry the same key, the first one in snapshot order wins.
        var image = snapshot?.Entries.Select(static entry => entry.Image).FirstOrDefault(candidate =>
            candidate != null && string.Equals(candidate.Key, key, StringComparison.Ordinal));
        // The snapshot's file name must match the key. This way a request can only reach the file
        // the snapshot recorded for that key.
        if (image == null || !PromoteImageCache.IsValidFileNameForKey(image.File, key))
        {
            // Only keys in the committed snapshot are served, never anything already in
            // the images directory.
            return Task.FromResult<PromoteImageFile?>(null);
        }

        var contentType = PromoteImageCache.ContentTypeForFileName(image.File);
        var path = _imageCache.GetPath(image.File);
        var info = new FileInfo(path);
        // An unknown extension and a missing file both come back as null, in the same way.
        if (contentType == null || !info.Exists)
        {
            // The snapshot knew the file but it is gone.
            return Task.FromResult<PromoteImageFile?>(null);
        }

        var modified = info.LastWriteTimeUtc;
        return Task.FromResult<PromoteImageFile?>(new PromoteImageFile(
            path,
            contentType,
            $"\"{key}-{modified.Ticks:x}\"",
            new DateTimeOffset(modified, TimeSpan.Zero)));
    }

    /// <summary>
    /// Returns the snapshot to answer with. A snapshot still inside the refresh interval
    /// is fresh; past that, a refresh is started (or the running one reused). A stale
    /// snapshot is answered at once; with no snapshot at all the caller waits for the
    /// refresh up to the request timeout.
    ///
    /// During a failure backoff the stale snapshot is served without even trying again.
    /// </summary>
    private async Task<PromoteSnapshot?> GetSnapshotAsync(CancellationToken cancellationToken)
    {
        Task refreshTask;
        PromoteSnapshot? stale;
        lock (_gate)
        {
            EnsureSnapshotLoaded();
            stale = _snapshot;

            var now = _timeProvider.GetUtcNow();
            if (IsFresh(stale, now) || IsInFailureBackoff(now))
            {
                return stale;
            }

            // The ??= reuses a refresh that is already running, so concurrent stale requests share
            // one download. CancellationToken.None keeps a caller's cancellation from stopping a
            // refresh that other requests may be waiting on.
            _refreshTask ??= Task.Run(RefreshAsync, CancellationToken.None);
            refreshTask = _refreshTask;
        }

        // Only the very first load, with no snapshot in memory or on disk, ever waits on the
        // network.
        if (stale != null)
        {
            // A stale snapshot is served without waiting on the refresh.
            return stale;
        }

        try
        {
            // Nothing to show yet, so wait for the refresh while the budget lasts.
            // WaitAsync's cancellation leaves the refresh task running, and a later
            // request can still join it.
            await refreshTask.WaitAsync(_requestTimeout, _timeProvider, cancellationToken);
        }
        catch (TimeoutException)
        {
            _logger.LogInformation(
                "Promote refresh did not finish within {Timeout}; answering without promotions", _requestTimeout);
        }

        // The snapshot is read again under the lock because the refresh may or may not have
        // committed while this request waited. After a timeout or a failure this can still be
        // null.
        lock (_gate)
        {
            return _snapshot;
        }
    }

    /// <summary>
    /// Brings the disk snapshot into memory on first use, so a restart answers from it
    /// immediately while the first network refresh is still running.
    /// </summary>
    private void EnsureSnapshotLoaded()
    {
        // Called with _gate held.
        if (_snapshotLoaded)
        {
            return;
        }

        // A missing or unreadable disk snapshot leaves null. That load still counts as done, so
        // the disk is not read again.
        _snapshot = _store.TryRead();
        _snapshotLoaded = true;
    }

    private bool IsFresh(PromoteSnapshot? snapshot, DateTimeOffset now)
    {
        if (snapshot == null)
        {
            return false;
        }

        // A fetch timestamp slightly ahead of local time (clock skew) still counts as fresh.
        var age = now - snapshot.FetchedAt;
        // With a 10 minute interval, a FetchedAt 5 minutes in the future gives an age of -5
        // minutes, which counts as fresh. One 12 minutes ahead gives -12 minutes, which is stale
        // and triggers a refresh, so a bad future stamp cannot pin the snapshot forever.
        return age >= -_refreshInterval && age < _refreshInterval;
    }

    private bool IsInFailureBackoff(DateTimeOffset now)
    {
        if (_lastFailureAt is not { } failure)
        {
            return false;
        }

        var since = now - failure;
        // A negative gap (the clock moved back) ends the backoff. With FailureRetryMinutes at 0
        // the backoff never applies, and every stale request retries.
        return since >= TimeSpan.Zero && since < _failureRetry;
    }

    private async Task RefreshAsync()
    {
        try
        {
            Commit(await BuildSnapshotAsync());
        }
        catch (Exception ex)
        {
            lock (_gate)
            {
                // The failure time is recorded before the finally block clears _refreshTask, so
                // the next request sees the backoff instead of starting another refresh at once.
                _lastFailureAt = _timeProvider.GetUtcNow();
            }

            _logger.LogWarning(ex, "Promote refresh failed; keeping the existing snapshot");
        }
        finally
        {
            lock (_gate)
            {
                // Clearing the task in every outcome lets a later stale request start a new
                // refresh.
                _refreshTask = null;
            }
        }
    }

    private void Commit(PromoteSnapshot snapshot)
    {
        try
        {
            // The disk is written before the in-memory swap, and a write failure does not stop the
            // new snapshot from being served.
            _store.Write(snapshot);
        }
        catch (Exception ex)
        {
            // Disk is an accelerator, not the data path.
            _logger.LogWarning(ex, "Could not write the promote snapshot {Path}; serving from memory", _store.SnapshotPath);
        }

        lock (_gate)
        {
            // _snapshotLoaded is set here too, so a later first-use disk read cannot overwrite
            // this newer in-memory snapshot. A success also ends any failure backoff.
            _snapshot = snapshot;
            _snapshotLoaded = true;
            _lastFailureAt = null;
        }

        var referencedImages = snapshot.Entries
            .Select(entry => entry.Image?.File)
            .Where(file => file != null)
            .Select(file => file!)
            .ToHashSet(StringComparer.Ordinal);
        // Pruning runs after the new snapshot is swapped in. A reader still holding the previous
        // snapshot may find its image file removed, and GetImageAsync then returns null for it.
        _imageCache?.Prune(referencedImages);

        _logger.LogInformation(
            "Promote refresh succeeded: {EntryCount} TallaTia entries, {ImageCount} cached images",
            snapshot.Entries.Count,
            referencedImages.Count);
    }

    /// <summary>
    /// Downloads and joins the two documents into a TallaTia-only snapshot.
    ///
    /// Everything that can reject an entry (targeting, dangling content reference,
    /// missing copy or link, already-seen id) is decided in the JSON phase, so the
    /// image phase downloads only entries that will be kept.
    /// </summary>
    private async Task<PromoteSnapshot> BuildSnapshotAsync()
    {
        // Reached only when the base URL was rejected at construction. Throwing here records a
        // failure, so the backoff limits retries.
        if (_baseUri == null || _imageCache == null)
        {
            throw new InvalidOperationException("The Promote:IndexBaseUrl setting is not a valid http or https URL.");
        }

        var client = _httpClientFactory.CreateClient();
        // One deadline covers both document fetches together, not each fetch separately.
        using var timeout = new CancellationTokenSource(_requestTimeout, _timeProvider);
        var flagsTask = FetchJsonAsync(client, new Uri(_baseUri, "promote.json"), timeout.Token);
        var contentTask = FetchJsonAsync(client, new Uri(_baseUri, "promote_content.json"), timeout.Token);

        JsonDocument? flags = null;
        JsonDocument? content = null;
        try
        {
            try
            {
                await Task.WhenAll(flagsTask, contentTask);
            }
            finally
            {
                // Results are read in the finally block so a document that did parse is still
                // disposed when the other fetch failed. WhenAll rethrows the first failure after
                // both tasks have finished.
                flags = flagsTask.IsCompletedSuccessfully ? flagsTask.Result : null;
                content = contentTask.IsCompletedSuccessfully ? contentTask.Result : null;
            }

            // Reaching this line means WhenAll completed without throwing, so both tasks succeeded
            // and neither document is null.
            var (candidates, updatedAt) = ParseDocuments(flags!.RootElement, content!.RootElement);
            await RunImagePhaseAsync(candidates, _imageCache);

            return new PromoteSnapshot
            {
                FetchedAt = _timeProvider.GetUtcNow(),
                SourceUpdatedAt = updatedAt,
                Entries = candidates.Select(candidate => candidate.Entry).ToList(),
            };
        }
        finally
        {
            flags?.Dispose();
            content?.Dispose();
        }
    }

    /// <summary>
    /// Fetches and parses one document in a single attempt inside the phase deadline;
    /// a failed refresh is retried by a later request once the failure backoff elapses.
    /// </summary>
    private static async Task<JsonDocument> FetchJsonAsync(HttpClient client, Uri url, CancellationToken cancellationToken)
    {
        using var response = await client.GetAsync(url, cancellationToken);
        response.EnsureSuccessStatusCode();
        await using var body = await response.Content.ReadAsStreamAsync(cancellationToken);
        return await JsonDocument.ParseAsync(body, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Joins the promotes and contents documents, in promote.json order, keeping only
    /// TallaTia entries with intact copy. Pure: the snapshot's ordering and which
    /// entries it references are decided here, with the images downloaded later.
    /// </summary>
    private static (List<Candidate> Candidates, string? UpdatedAt) ParseDocuments(
        JsonElement flagsRoot,
        JsonElement contentRoot)
    {
        if (flagsRoot.ValueKind != JsonValueKind.Object
            || !flagsRoot.TryGetProperty("promotes", out var promotesArray)
            || promotesArray.ValueKind != JsonValueKind.Array)
        {
            throw new InvalidDataException("promote.json has no promotes array.");
        }

        if (contentRoot.ValueKind != JsonValueKind.Object
            || !contentRoot.TryGetProperty("contents", out var contentsArray)
            || contentsArray.ValueKind != JsonValueKind.Array)
        {
            throw new InvalidDataException("promote_content.json has no contents array.");
        }

        var contentsById = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
        foreach (var content in contentsArray.EnumerateArray())
        {
            if (content.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            var id = ReadString(content, "id");
            // Contents without a non-empty string id cannot be joined and are skipped.
            if (id is { Length: > 0 })
            {
                // TryAdd keeps the first content object for a repeated id and ignores the later
                // ones.
                contentsById.TryAdd(id, content);
            }
        }

        var candidates = new List<Candidate>();
        var seenIds = new HashSet<string>(StringComparer.Ordinal);

        foreach (var flag in promotesArray.EnumerateArray())
        {
            if (flag.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            var id = ReadString(flag, "id");
            if (id is not { Length: > 0 } || !flag.TryGetProperty("on", out var on))
            {
                continue;
            }

            // "on" must be a JSON boolean. A missing, string or numeric value drops the entry
            // instead of guessing.
            if (on.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
            {
                continue;
            }

            if (!ContainsTallatiaPlatform(flag))
            {
                continue;
            }

            // A promote whose content id is absent from promote_content.json is dropped.
            if (!contentsById.TryGetValue(id, out var content))
            {
                continue;
            }

            var contentSnapshot = ParseContent(content);
            // The id is marked as seen only after its content is valid. A later duplicate promote
            // is then skipped, but an invalid earlier one does not block a valid later one.
            if (contentSnapshot == null || !seenIds.Add(id))
            {
                continue;
            }

            candidates.Add(new Candidate(
                new PromoteSnapshotEntry
                {
                    Id = id,
                    On = on.ValueKind == JsonValueKind.True,
                    StartTime = ReadString(flag, "startTime"),
                    EndTime = ReadString(flag, "endTime"),
                    Content = contentSnapshot,
                },
                ParseImageDescriptor(content)));
        }

        return (candidates, ReadString(flagsRoot, "updatedAt"));
    }

    private static bool ContainsTallatiaPlatform(JsonElement flag)
    {
        if (!flag.TryGetProperty("platforms", out var platforms) || platforms.ValueKind != JsonValueKind.Array)
        {
            return false;
        }

        foreach (var platform in platforms.EnumerateArray())
        {
            // The platform match is ordinal and case-sensitive.
            if (platform.ValueKind == JsonValueKind.String && platform.GetString() == TallatiaPlatform)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rejects an entry whose copy or link cannot be served, independent of language.
    /// Title and description objects and a non-empty link are required.
    /// </summary>
    private static PromoteSnapshotContent? ParseContent(JsonElement content)
    {
        if (!content.TryGetProperty("title", out var title)
            || title.ValueKind != JsonValueKind.Object
            || !content.TryGetProperty("description", out var description)
            || description.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        var link = ReadString(content, "link");
        if (link is not { Length: > 0 })
        {
            return null;
        }

        return new PromoteSnapshotContent
        {
            Title = ReadLocalizedMap(title),
            Description = ReadLocalizedMap(description),
            Cta = content.TryGetProperty("cta", out var cta) && cta.ValueKind == JsonValueKind.Object
                ? ReadLocalizedMap(cta)
                : new Dictionary<string, string>(),
            Link = link,
        };
    }

    private static PromoteImageDescriptor? ParseImageDescriptor(JsonElement content)
    {
        if (!content.TryGetProperty("image", out var image) || image.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        return new PromoteImageDescriptor(
            ReadString(image, "src"),
            ReadPositiveInt(image, "width"),
            ReadPositiveInt(image, "height"));
    }

    private static int ReadPositiveInt(JsonElement element, string name)
    {
        // A missing, non-integer, non-positive or out-of-range dimension reads as 0.
        return element.TryGetProperty(name, out var value)
            && value.ValueKind == JsonValueKind.Number
            && value.TryGetInt32(out var number)
            && number > 0
                ? number
                : 0;
    }

    private static Dictionary<string, string> ReadLocalizedMap(JsonElement element)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var property in element.EnumerateObject())
        {
            if (property.Value.ValueKind != JsonValueKind.String)
            {
                continue;
            }

            var value = property.Value.GetString();
            // Blank values are dropped and the kept ones are trimmed, so locale fallback never
            // picks whitespace-only copy.
            if (value != null && !string.IsNullOrWhiteSpace(value))
            {
                values[property.Name] = value.Trim();
            }
        }

        return values;
    }

    private static string? ReadString(JsonElement element, string name)
    {
        if (element.ValueKind != JsonValueKind.Object
            || !element.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        // Whitespace-only strings read as null, the same as a missing property.
        var text = value.GetString()?.Trim();
        return string.IsNullOrEmpty(text) ? null : text;
    }

    /// <summary>
    /// Downloads the images of the built snapshot, a couple at a time, within a budget
    /// as long as the request timeout. Whatever is still in flight at the deadline is
    /// abandoned and its entry is kept without an image.
    /// </summary>
    private async Task RunImagePhaseAsync(List<Candidate> candidates, PromoteImageCache imageCache)
    {
        if (candidates.Count == 0)
        {
            return;
        }

        // This budget is separate from the fetch deadline. With a 30 second request timeout, a
        // refresh can take about 30 seconds for the documents plus up to 30 seconds for images.
        using var budget = new CancellationTokenSource(_requestTimeout, _timeProvider);
        try
        {
            await Parallel.ForEachAsync(
                candidates,
                new ParallelOptions { MaxDegreeOfParallelism = ImageConcurrency, CancellationToken = budget.Token },
                async (candidate, token) =>
                {
                    var entry = candidate.Entry;
                    // Each task writes only its own entry. Entries whose download was cancelled or
                    // not started keep a null Image and are served without one.
                    entry.Image = await imageCache.EnsureAsync(candidate.Image, token);
                });
        }
        catch (OperationCanceledException)
        {
            // Parallel.ForEachAsync reports the expired budget as OperationCanceledException. The
            // entries are still committed, so a slow image never costs the whole refresh.
            _logger.LogInformation(
                "Promote image phase ran out of its {Budget} budget; unfinished entries are served without an image", _requestTimeout);
        }
    }

    private PromotesResponseDto BuildResponse(PromoteSnapshot? snapshot, string resolvedLocale)
    {
        var response = new PromotesResponseDto
        {
            Locale = resolvedLocale,
            UpdatedAt = snapshot?.SourceUpdatedAt ?? string.Empty,
        };

        if (snapshot == null)
        {
            return response;
        }

        var now = _timeProvider.GetUtcNow();
        foreach (var entry in snapshot.Entries)
        {
            var item = TryBuildItem(entry, resolvedLocale, now);
            if (item != null)
            {
                response.Items.Add(item);
            }
        }

        return response;
    }

    /// <summary>
    /// Builds one response item, or returns null when the entry must not be served:
    /// switched off, outside its live window, missing localized copy for the locale,
    /// or with a link that is not an http(s) URL.
    /// </summary>
    private PromoteItemDto? TryBuildItem(PromoteSnapshotEntry entry, string resolvedLocale, DateTimeOffset now)
    {
        // On and the window are checked at read time, so a snapshot built before a start time
        // begins serving that entry without a refresh.
        if (!entry.On || !IsInsideWindow(entry, now))
        {
            return null;
        }

        var title = PromoteLocaleResolver.PickLocalized(entry.Content.Title, resolvedLocale);
        var description = PromoteLocaleResolver.PickLocalized(entry.Content.Description, resolvedLocale);

        // The link is checked for http(s) here, at read time. ParseContent only requires it to be
        // non-empty.
        if (title == null || description == null || !IsHttpUrl(entry.Content.Link))
        {
            return null;
        }

        return new PromoteItemDto
        {
            Id = entry.Id,
            Title = title,
            Description = description,
            CtaLabel = PromoteLocaleResolver.PickLocalized(entry.Content.Cta, resolvedLocale),
            Link = entry.Content.Link,
            Image = BuildImage(entry.Image),
        };
    }

    /// <summary>
    /// Points the client at the cached bytes instead of the origin URL, and only at
    /// bytes that exist under the snapshot's file name, so a promote whose download
    /// failed is served without the image.
    /// </summary>
    private PromoteImageDto? BuildImage(PromoteSnapshotImage? image)
    {
        // The file is checked on every response, so an image deleted from disk drops out of the
        // payload instead of producing a broken URL.
        if (image == null
            || _imageCache == null
            || !PromoteImageCache.IsValidFileNameForKey(image.File, image.Key)
            || !File.Exists(_imageCache.GetPath(image.File)))
        {
            return null;
        }

        return new PromoteImageDto
        {
            Url = ImageUrlPrefix + image.Key,
            Width = image.Width,
            Height = image.Height,
        };
    }

    private static bool IsInsideWindow(PromoteSnapshotEntry entry, DateTimeOffset now)
    {
        // An unparseable start or end hides the entry. A blank one means that side of the window
        // is open.
        if (!TryParseTimestamp(entry.StartTime, out var startTime)
            || !TryParseTimestamp(entry.EndTime, out var endTime))
        {
            return false;
        }

        // An empty window is no window at all.
        if (startTime is { } start && endTime is { } end && start >= end)
        {
            return false;
        }

        // The start is inclusive and the end is exclusive.
        if (startTime is { } open && now < open)
        {
            return false;
        }

        return endTime is not { } close || now < close;
    }

    private static bool TryParseTimestamp(string? value, out DateTimeOffset? timestamp)
    {
        timestamp = null;
        if (string.IsNullOrWhiteSpace(value))
        {
            return true;
        }

        // A timestamp without a zone is read as UTC.
        if (DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                out var parsed))
        {
            timestamp = parsed;
            return true;
        }

        return false;
    }

    private static bool IsHttpUrl(string? value)
    {
        return Uri.TryCreate(value, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>
    /// Parses the index base URL into an absolute http(s) URI ending in "/", so relative
    /// child paths resolve inside it instead of replacing its last segment. Null when
    /// the value is not an absolute http(s) URL.
    /// </summary>
    private static Uri? ParseBaseUri(string? baseUrl)
    {
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return null;
        }

        // A base ending in ".../index" becomes ".../index/". Without the slash, "promote.json"
        // would replace "index" instead of resolving beneath it. Repeated trailing slashes
        // collapse to one.
        if (!Uri.TryCreate(baseUrl.Trim().TrimEnd('/') + "/", UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            return null;
        }

        return uri;
    }

    private sealed record Candidate(PromoteSnapshotEntry Entry, PromoteImageDescriptor? Image);
}

/// <summary>
/// The committed relay snapshot: TallaTia-only, joined and filtered down to entries with
/// intact copy, with each entry's image cached to disk where the download succeeded.
/// </summary>
internal sealed class PromoteSnapshot
{
    /// <summary>Version of the on-disk shape.</summary>
    public const int CurrentSchemaVersion = 1;

    /// <summary>
    /// Stored with the snapshot so a reader can recognize the on-disk shape it was written in.
    /// </summary>
    public int SchemaVersion { get; set; } = CurrentSchemaVersion;

    public DateTimeOffset FetchedAt { get; set; }

    /// <summary>The index's own updatedAt, forwarded as the outer response field.</summary>
    public string? SourceUpdatedAt { get; set; }

    public List<PromoteSnapshotEntry> Entries { get; set; } = new();
}

/// <summary>
/// One TallaTia promote. Time window, image and localized content travel together so
/// the time filter can be applied at read time without re-fetching.
/// </summary>
internal sealed class PromoteSnapshotEntry
{
    public string Id { get; set; } = string.Empty;
    public bool On { get; set; }
    public string? StartTime { get; set; }
    public string? EndTime { get; set; }

    /// <summary>Null when the media was not cached; the entry is then served without an image.</summary>
    public PromoteSnapshotImage? Image { get; set; }

    public PromoteSnapshotContent Content { get; set; } = new();
}

/// <summary>
/// The copy-bearing parts of a promote, each with only its non-blank locale keys so the
/// UI language can be resolved at read time.
/// A promote without title, description and link is rejected before it becomes a snapshot.
/// </summary>
internal sealed class PromoteSnapshotContent
{
    public Dictionary<string, string> Title { get; set; } = new();

    public Dictionary<string, string> Description { get; set; } = new();

    public Dictionary<string, string> Cta { get; set; } = new();

    public string Link { get; set; } = string.Empty;
}
