using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.Services;

/// <summary>
/// Downloads promote images from Index and stores them locally.
/// </summary>
internal sealed class PromoteImageCache
{
    /// <summary>Name of the HttpClient used for image downloads.</summary>
    public const string HttpClientName = "PromoteImages";

    /// <summary>Redirect targets are followed manually so each hop is origin-checked.</summary>
    private const int MaxRedirects = 3;

    /// <summary>Bytes read to sniff the image format before committing to a download.</summary>
    private const int SniffLength = 64;

    /// <summary>Buffer size for the download-to-disk copy.</summary>
    private const int CopyBufferSize = 81920;

    /// <summary>
    /// A .tmp file older than this is treated as left over from an interrupted download and deleted
    /// by Prune; younger ones may still be in flight.
    /// </summary>
    private static readonly TimeSpan StaleTempFileAge = TimeSpan.FromHours(1);

    /// <summary>Extensions probed, in order, when looking for an already cached file.</summary>
    private static readonly string[] KnownExtensions = ["png", "jpg", "webp", "gif", "avif"];

    /// <summary>
    /// Same shape as ComputeKey output: 32 lowercase hex chars, so uppercase keys never validate.
    /// </summary>
    private static readonly Regex KeyPattern =
        new("^[0-9a-f]{32}$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches only finished cache files; temp names like key.guid.tmp never match, so Prune
    /// handles them separately.
    /// </summary>
    private static readonly Regex FileNamePattern =
        new(@"^(?<key>[0-9a-f]{32})\.(?<ext>png|jpg|webp|gif|avif)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _imagesDirectory;
    private readonly Uri _baseUri;
    private readonly long _maxImageBytes;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger _logger;

    public PromoteImageCache(
        IHttpClientFactory httpClientFactory,
        string imagesDirectory,
        Uri baseUri,
        long maxImageBytes,
        TimeProvider timeProvider,
        ILogger logger)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _imagesDirectory = imagesDirectory ?? throw new ArgumentNullException(nameof(imagesDirectory));
        _baseUri = baseUri ?? throw new ArgumentNullException(nameof(baseUri));
        // A zero or negative cap is raised to 1 byte, which rejects every real image rather than
        // disabling the limit.
        _maxImageBytes = Math.Max(1, maxImageBytes);
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>A cache key is exactly 32 lowercase hex characters.</summary>
    public static bool IsValidKey(string? key) => key is not null && KeyPattern.IsMatch(key);

    /// <summary>True when <paramref name="fileName"/> is a cache file for exactly this key.</summary>
    public static bool IsValidFileNameForKey(string? fileName, string? key)
    {
        if (fileName is null || !IsValidKey(key))
        {
            return false;
        }

        Match match = FileNamePattern.Match(fileName);
        // Ordinal compare ties the file to exactly this key, so one key's file name can never be
        // served for another key.
        return match.Success && string.Equals(match.Groups["key"].Value, key, StringComparison.Ordinal);
    }

    /// <summary>
    /// Resolves a document <c>src</c> against the Index base URI. Returns null unless the result
    /// is an absolute http(s) URL on the exact same scheme, host and port as Index.
    /// </summary>
    public static Uri? ResolveUrl(string? src, Uri baseUri)
    {
        if (string.IsNullOrWhiteSpace(src))
        {
            return null;
        }

        string trimmed = src.Trim();

        // Protocol-relative URLs and backslashes are not something static documents legitimately produce.
        if (trimmed.StartsWith("//", StringComparison.Ordinal) || trimmed.Contains('\\'))
        {
            return null;
        }

        if (!Uri.TryCreate(baseUri, trimmed, out Uri? resolved))
        {
            return null;
        }

        // Relative and absolute sources alike end up checked against the Index origin here.
        return IsAcceptableOrigin(resolved, baseUri) ? resolved : null;
    }

    /// <summary>Stable cache key for a promote image: first 32 hex chars of the SHA256 of the absolute URL.</summary>
    public static string ComputeKey(Uri resolvedUrl)
    {
        ArgumentNullException.ThrowIfNull(resolvedUrl);
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(resolvedUrl.AbsoluteUri));
        // 64 hex chars from SHA256 cut to 32, i.e. 128 bits; lowercased to match KeyPattern.
        return Convert.ToHexString(hash)[..32].ToLowerInvariant();
    }

    /// <summary>Sniffs a raster image format from its leading bytes. Returns null for anything else, including SVG and HTML.</summary>
    public static string? SniffExtension(ReadOnlySpan<byte> header)
    {
        // Full 8-byte PNG signature; shorter input can never match, so a truncated body yields
        // null.
        if (header.Length >= 8 && header[0] == 0x89 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G'
            && header[4] == 0x0D && header[5] == 0x0A && header[6] == 0x1A && header[7] == 0x0A)
        {
            return "png";
        }

        if (header.Length >= 3 && header[0] == 0xFF && header[1] == 0xD8 && header[2] == 0xFF)
        {
            return "jpg";
        }

        // Only the two GIF version tags are accepted.
        if (header.Length >= 6 && (header[..6].SequenceEqual("GIF87a"u8) || header[..6].SequenceEqual("GIF89a"u8)))
        {
            return "gif";
        }

        // RIFF is shared by other formats, so bytes 8 to 12 must read WEBP as well.
        if (header.Length >= 12 && header[..4].SequenceEqual("RIFF"u8) && header[8..12].SequenceEqual("WEBP"u8))
        {
            return "webp";
        }

        if (AvifFileSignature.IsAvifFile(header))
        {
            return "avif";
        }

        return null;
    }

    /// <summary>Content type for a stored file, or null for an extension that is not a cache format.</summary>
    public static string? ContentTypeForFileName(string fileName)
    {
        return Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".jpg" => "image/jpeg",
            ".webp" => "image/webp",
            ".gif" => "image/gif",
            ".avif" => "image/avif",
            _ => null,
        };
    }

    /// <summary>Absolute path to a cached file. <paramref name="fileName"/> must already be validated.</summary>
    public string GetPath(string fileName) => Path.Combine(_imagesDirectory, fileName);

    /// <summary>
    /// Returns the local record for an image, downloading it once if it is not already cached.
    /// Returns null when the source is unsafe, unreachable, too large or not a supported raster image,
    /// so the caller drops the screenshot instead of failing the whole promote request.
    /// </summary>
    public async Task<PromoteSnapshotImage?> EnsureAsync(
        PromoteImageDescriptor? descriptor,
        CancellationToken cancellationToken)
    {
        // Non-positive dimensions drop the image before any network or disk work.
        if (descriptor is null || descriptor.Width <= 0 || descriptor.Height <= 0)
        {
            return null;
        }

        Uri? url = ResolveUrl(descriptor.Src, _baseUri);
        if (url is null)
        {
            _logger.LogWarning("Skipping promote image with a source that is not on the Index origin: {Source}", descriptor.Src);
            return null;
        }

        string key = ComputeKey(url);

        try
        {
            // A hit on any known extension skips the download; the stored size comes from disk,
            // not from the descriptor.
            string? cachedFile = FindCachedFile(key);
            if (cachedFile is not null)
            {
                return CreateRecord(key, cachedFile, new FileInfo(GetPath(cachedFile)).Length, descriptor);
            }

            (string Extension, long Bytes)? downloaded = await DownloadAsync(url, key, cancellationToken);
            return downloaded is null ? null : CreateRecord(key, $"{key}.{downloaded.Value.Extension}", downloaded.Value.Bytes, descriptor);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Promote image download was cancelled or ran out of time: {Url}", url);
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Promote image could not be cached: {Url}", url);
            return null;
        }
    }

    /// <summary>Deletes cached files that are no longer referenced, plus stale leftovers from interrupted downloads.</summary>
    public void Prune(IReadOnlySet<string> referencedFileNames)
    {
        ArgumentNullException.ThrowIfNull(referencedFileNames);

        try
        {
            if (!Directory.Exists(_imagesDirectory))
            {
                return;
            }

            DateTimeOffset now = _timeProvider.GetUtcNow();
            foreach (string path in Directory.EnumerateFiles(_imagesDirectory))
            {
                string fileName = Path.GetFileName(path);

                try
                {
                    // Cache files are kept only if named in the set; the match is whatever
                    // comparer the caller's set uses.
                    if (FileNamePattern.IsMatch(fileName))
                    {
                        if (!referencedFileNames.Contains(fileName))
                        {
                            File.Delete(path);
                        }

                        continue;
                    }

                    // Only in-flight downloads use the .tmp suffix; never touch anything else in the directory.
                    if (fileName.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)
                        && now - new DateTimeOffset(File.GetLastWriteTimeUtc(path), TimeSpan.Zero) > StaleTempFileAge)
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Could not delete promote image cache file {Path}", path);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not prune promote image cache {Directory}", _imagesDirectory);
        }
    }

    private string? FindCachedFile(string key)
    {
        // Probed in KnownExtensions order; if the same key exists under two extensions, the
        // earlier one wins.
        foreach (string extension in KnownExtensions)
        {
            string fileName = $"{key}.{extension}";
            if (File.Exists(GetPath(fileName)))
            {
                return fileName;
            }
        }

        return null;
    }

    private static PromoteSnapshotImage CreateRecord(
        string key,
        string fileName,
        long bytes,
        PromoteImageDescriptor descriptor)
    {
        return new PromoteSnapshotImage
        {
            Key = key,
            File = fileName,
            ContentType = ContentTypeForFileName(fileName) ?? string.Empty,
            Bytes = bytes,
            Width = descriptor.Width,
            Height = descriptor.Height,
        };
    }

    /// <summary>
    /// Streams the image to a temp file then atomically renames it, so a concurrent or crashed
    /// promote can never observe a half-written file. Returns the extension actually written.
    /// </summary>
    private async Task<(string Extension, long Bytes)?> DownloadAsync(Uri url, string key, CancellationToken cancellationToken)
    {
        HttpClient httpClient = _httpClientFactory.CreateClient(HttpClientName);
        Uri current = url;

        // The request count is MaxRedirects + 1: the first request plus up to three followed
        // redirects.
        for (int redirects = 0; redirects <= MaxRedirects; redirects++)
        {
            using HttpRequestMessage request = new(HttpMethod.Get, current);
            using HttpResponseMessage response = await httpClient.SendAsync(
                request,
                HttpCompletionOption.ResponseHeadersRead,
                cancellationToken);

            if (IsRedirect(response.StatusCode))
            {
                // A relative Location is resolved against the hop that returned it, not the
                // original URL.
                Uri? next = response.Headers.Location is null
                    ? null
                    : response.Headers.Location.IsAbsoluteUri
                        ? response.Headers.Location
                        : new Uri(current, response.Headers.Location);

                // Each hop is origin-checked, so a same-site redirect can never lead off-site.
                if (next is null || !IsAcceptableOrigin(next, _baseUri))
                {
                    _logger.LogWarning("Promote image redirect to another origin was not followed: {Url}", current);
                    return null;
                }

                current = next;
                continue;
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                _logger.LogWarning("Promote image request returned {StatusCode}: {Url}", (int)response.StatusCode, current);
                return null;
            }

            long? declaredLength = response.Content.Headers.ContentLength;
            // The declared length is only an early rejection; the stream is still counted, since
            // the header can be absent or wrong.
            if (declaredLength is > 0 && declaredLength.Value > _maxImageBytes)
            {
                _logger.LogWarning("Promote image is larger than {Max} bytes: {Url}", _maxImageBytes, current);
                return null;
            }

            await using Stream body = await response.Content.ReadAsStreamAsync(cancellationToken);
            return await StoreAsync(body, key, current, cancellationToken);
        }

        _logger.LogWarning("Promote image was redirected too many times: {Url}", url);
        return null;
    }

    /// <summary>Copies a download stream to disk behind a format sniff, enforcing the size cap.</summary>
    private async Task<(string Extension, long Bytes)?> StoreAsync(
        Stream body,
        string key,
        Uri url,
        CancellationToken cancellationToken)
    {
        byte[] header = new byte[SniffLength];
        // Reads up to 64 bytes without throwing on a short body; a body shorter than a signature
        // then fails the sniff.
        int headerLength = await body.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false, cancellationToken);

        string? extension = SniffExtension(header.AsSpan(0, headerLength));
        if (extension is null)
        {
            _logger.LogWarning("Promote image is not a supported raster image and was rejected: {Url}", url);
            return null;
        }

        // Only reachable when the cap is below 64 bytes.
        if (headerLength > _maxImageBytes)
        {
            return null;
        }

        Directory.CreateDirectory(_imagesDirectory);

        // A GUID in the temp name lets concurrent downloads of the same key avoid colliding with
        // CreateNew.
        string tempPath = GetPath($"{key}.{Guid.NewGuid():N}.tmp");
        string finalPath = GetPath($"{key}.{extension}");
        long total = headerLength;
        bool oversize = false;

        try
        {
            await using (FileStream file = new(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, CopyBufferSize, FileOptions.Asynchronous))
            {
                await file.WriteAsync(header.AsMemory(0, headerLength), cancellationToken);

                byte[] buffer = new byte[CopyBufferSize];
                int read;
                while ((read = await body.ReadAsync(buffer, cancellationToken)) > 0)
                {
                    // The count is checked before the write, so the temp file never holds more
                    // than the cap.
                    total += read;
                    if (total > _maxImageBytes)
                    {
                        oversize = true;
                        break;
                    }

                    await file.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                }
            }

            if (oversize)
            {
                _logger.LogWarning("Promote image exceeded {Max} bytes and was discarded: {Url}", _maxImageBytes, url);
                return null;
            }

            // Same directory as the final file, so the rename is atomic on NTFS and POSIX.
            File.Move(tempPath, finalPath, overwrite: true);
            return (extension, total);
        }
        finally
        {
            // After a successful move the temp path no longer exists, so this only cleans up
            // rejected or failed downloads.
            TryDelete(tempPath);
        }
    }

    private static bool IsRedirect(HttpStatusCode status) =>
        status is HttpStatusCode.Moved or HttpStatusCode.Redirect or HttpStatusCode.RedirectMethod or HttpStatusCode.TemporaryRedirect or HttpStatusCode.PermanentRedirect;

    private static bool IsAcceptableOrigin(Uri candidate, Uri baseUri)
    {
        // A URL carrying user info is rejected even when the host matches.
        return candidate.IsAbsoluteUri
            && (candidate.Scheme == Uri.UriSchemeHttp || candidate.Scheme == Uri.UriSchemeHttps)
            && string.IsNullOrEmpty(candidate.UserInfo)
            && string.Equals(candidate.Scheme, baseUri.Scheme, StringComparison.OrdinalIgnoreCase)
            && string.Equals(candidate.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase)
            && candidate.Port == baseUri.Port;
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Best effort: a leftover temp file is reaped by Prune.
        }
    }
}
