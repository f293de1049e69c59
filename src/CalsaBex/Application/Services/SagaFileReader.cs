/*
 * Reads a Saga's on-disk state below a registered project and raises ABP business errors for
 * invalid ids, unsafe paths, oversized files and malformed data. Both public reads follow the same
 * order: validate the id, resolve the project path through any links, require a matching saga.json
 * identity, then read status.json or one key markdown file through ContainedPath, which refuses
 * links that leave the Saga root. Each file is read under its own byte limit. A missing status or
 * key file is reported as absent rather than as an error.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Sagas;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Domain.Entities;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads explicit Saga files beneath a registered Project path only. An absent
/// file is empty data; malformed controlled metadata is an ABP business error.
/// </summary>
public sealed class SagaFileReader
{
    /// <summary>
    /// Byte limits for saga.json, status.json and the markdown files: 64 KiB, 256 KiB and 512 KiB.
    /// </summary>
    public const int IdentityLimit = 65536;
    public const int StatusLimit = 262144;
    public const int KeyFileLimit = 524288;

    public static void ValidateId(string sagaId)
    {
        // The null check comes first so a null id never reaches the regex; names such as runtime
        // match the pattern but are still refused as reserved.
        if (string.IsNullOrEmpty(sagaId) || !IdPattern.IsMatch(sagaId) || Reserved.Contains(sagaId))
            throw new BusinessException(SagaErrorCodes.InvalidId,
                "Saga ID must be 1–63 lowercase letters, digits or hyphens, start with a letter or digit, and not be a reserved method directory.",
                logLevel: LogLevel.Warning);
    }
    public async Task<SagaSummaryDto> ReadAsync(string projectPath, string sagaId,
        CancellationToken cancellationToken = default)
    {
        // The id is checked before any path work, so only a single plain segment ever reaches
        // ContainedPath.
        ValidateId(sagaId);
        var project = ResolveProjectPath(projectPath);
        var root = Path.Combine(project, ".tallatia", "sagas");
        await EnsureIdentityAsync(project, root, sagaId, cancellationToken);

        // Status is read only after the identity check passes, so a Saga without saga.json is
        // NotFound even if status.json exists.
        var status = await ReadBoundedAsync(ContainedPath(project, root, sagaId, "runtime", "status.json"), StatusLimit, cancellationToken);
        if (status is null) return new SagaSummaryDto(sagaId, false, null);
        try
        {
            using var document = JsonDocument.Parse(status);
            var element = document.RootElement;
            // A status written for another Saga id or another schema is rejected rather than
            // reported.
            if (element.GetProperty("schema").GetString() != "saga-status/2" || element.GetProperty("sagaId").GetString() != sagaId)
                throw InvalidData();

            var revision = Nonnegative(element.GetProperty("revision"));
            var state = element.GetProperty("state").GetString() ?? "";
            // A null state becomes the empty string, which is not in States and so fails here too.
            if (!States.Contains(state)) throw InvalidData();
            var artifacts = element.GetProperty("artifacts");
            var availability = new SagaArtifactsDto(artifacts.GetProperty("goal").GetBoolean(),
                artifacts.GetProperty("research").GetBoolean(),
                artifacts.GetProperty("acceptance").GetBoolean(),
                artifacts.GetProperty("plan").GetBoolean());
            var next = element.GetProperty("nextArtifact");
            var nextArtifact = next.ValueKind == JsonValueKind.Null ? null : next.GetString();
            // nextArtifact may be JSON null or one of the four artifact names; any other string is
            // invalid.
            if (nextArtifact is not null and not ("goal" or "research" or "acceptance" or "plan"))
                throw InvalidData();

            var counts = element.GetProperty("counts");
            var countsDto = new SagaCountsDto(
                Nonnegative(counts.GetProperty("total")), Nonnegative(counts.GetProperty("done")),
                Nonnegative(counts.GetProperty("blocked")), Nonnegative(counts.GetProperty("pending")),
                Nonnegative(counts.GetProperty("superseded")));
            // Superseded is left out of the sum. The long cast keeps the sum from wrapping when
            // done, blocked and pending are each near int.MaxValue. E.g. total 10 with done 4,
            // blocked 1 and pending 5 passes, whatever superseded is.
            if ((long)countsDto.Done + countsDto.Blocked + countsDto.Pending != countsDto.Total)
                throw InvalidData();

            // A JSON null note is invalid; an empty string is accepted.
            var note = element.GetProperty("note").GetString() ?? throw InvalidData();
            return new SagaSummaryDto(sagaId, true, new SagaSnapshotDto(
                revision, state, ReadUtc(element.GetProperty("updatedAt")), note, availability, nextArtifact, countsDto));
        }
        catch (Exception ex) when (IsParseFailure(ex)) { throw InvalidData(); }
    }


    public async Task<SagaFileDto> ReadFileAsync(string projectPath, string sagaId, SagaFileKind kind,
        CancellationToken cancellationToken = default)
    {
        ValidateId(sagaId);
        var project = ResolveProjectPath(projectPath);
        var root = Path.Combine(project, ".tallatia", "sagas");
        await EnsureIdentityAsync(project, root, sagaId, cancellationToken);
        var name = KeyFileName(kind);
        var bytes = await ReadBoundedAsync(ContainedPath(project, root, sagaId, name), KeyFileLimit, cancellationToken);
        // A missing key file is reported as absent with empty text.
        if (bytes is null) return new SagaFileDto(sagaId, kind, false, "");

        var content = bytes.AsSpan();
        // A leading UTF-8 byte order mark is dropped; invalid UTF-8 after it raises InvalidData
        // instead of producing replacement characters.
        if (content.StartsWith(Utf8Bom)) content = content[Utf8Bom.Length..];
        try
        {
            return new SagaFileDto(sagaId, kind, true, StrictUtf8.GetString(content));
        }
        catch (DecoderFallbackException) { throw InvalidData(); }
    }

    /// <summary>
    /// A value outside the four listed kinds throws ArgumentOutOfRangeException rather than a
    /// business error.
    /// </summary>
    private static string KeyFileName(SagaFileKind kind) => kind switch
    {
        SagaFileKind.Goal => "goal.md",
        SagaFileKind.Research => "research.md",
        SagaFileKind.Acceptance => "acceptance.md",
        SagaFileKind.Progress => "progress.md",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unsupported Saga file kind.")
    };


    private static async Task EnsureIdentityAsync(string project, string root, string sagaId, CancellationToken cancellationToken)
    {
        // A missing saga.json is the only condition reported as NotFound.
        var identity = await ReadBoundedAsync(ContainedPath(project, root, sagaId, "saga.json"), IdentityLimit, cancellationToken)
            ?? throw new BusinessException(SagaErrorCodes.NotFound, "Saga identity was not found.", logLevel: LogLevel.Warning);
        try
        {
            using var document = JsonDocument.Parse(identity);
            var value = document.RootElement;
            // The identity must name this same Saga and method 1.
            if (value.GetProperty("id").GetString() != sagaId || value.GetProperty("method").GetInt32() != 1)
                throw InvalidData();
            // createdAt is parsed only to validate its format; the value is discarded.
            ReadUtc(value.GetProperty("createdAt"));
            return;
        }
        catch (Exception ex) when (IsParseFailure(ex)) { throw InvalidData(); }
    }

    /// <summary>
    /// Covers JSON syntax errors, missing properties, wrong value kinds and numbers that don't fit;
    /// any other exception escapes unchanged.
    /// </summary>
    private static bool IsParseFailure(Exception e) => e is
        JsonException or KeyNotFoundException or InvalidOperationException or FormatException or OverflowException;

    private static BusinessException InvalidData() => new BusinessException(SagaErrorCodes.InvalidData,
        "Saga identity or status is malformed, inconsistent, or unsupported.", logLevel: LogLevel.Warning);

    private static int Nonnegative(JsonElement value)
    {
        // A fractional value or one beyond int range makes GetInt32 throw, and the callers turn
        // that into InvalidData.
        var number = value.GetInt32();
        if (number < 0) throw InvalidData();
        return number;
    }

    private static DateTime ReadUtc(JsonElement value)
    {
        // Only UTC text ending in a literal Z is accepted, with whole seconds or a fraction of up
        // to seven digits; an offset such as +02:00, or a null value, fails. The styles give the
        // result a Kind of Utc.
        if (!DateTime.TryParseExact(value.GetString(), ["yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'"],
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var utc))
            throw InvalidData();
        return utc;
    }


    private static string ResolveProjectPath(string projectPath)
    {
        // Walks the absolute path from its root one component at a time, replacing each link with
        // its final target and continuing from there; e.g. if /work links to /data/work, /work/app
        // resolves to /data/work/app. A link whose target cannot be resolved is UnsafePath, and
        // components that don't exist are kept as written.
        var path = Path.GetFullPath(projectPath);
        var current = Path.GetPathRoot(path)!;
        foreach (var part in path[current.Length..].Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
        {
            current = Path.Combine(current, part);
            var info = new DirectoryInfo(current);
            if (info.LinkTarget is null) continue;
            current = info.ResolveLinkTarget(returnFinalTarget: true)?.FullName ?? throw UnsafePath();
        }
        // Trailing separators are trimmed so the result combines predictably with later segments.
        return Path.TrimEndingDirectorySeparator(current);
    }

    private static BusinessException UnsafePath() => new BusinessException(SagaErrorCodes.UnsafePath,
        "Saga path resolves outside the registered project's Saga root.", logLevel: LogLevel.Warning);

    private static bool Inside(string root, string candidate)
    {
        // E.g. with root /p/.tallatia/sagas, the path /p/.tallatia/sagas/s1 gives s1 and passes,
        // while /p/.tallatia/other gives ../other and fails. A path on another drive stays rooted
        // and fails, and the root itself gives . and counts as inside.
        var relative = Path.GetRelativePath(root, candidate);
        return !Path.IsPathRooted(relative) && relative != ".." &&
               !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }

    private static string ContainedPath(string project, string root, params string[] segments)
    {
        var current = project;
        // The walk starts at the project, so .tallatia and sagas themselves are checked for links
        // as well.
        var walk = new[] { ".tallatia", "sagas" }.Concat(segments).ToArray();
        for (var index = 0; index < walk.Length; index++)
        {
            current = Path.Combine(current, walk[index]);
            var info = new FileInfo(current);
            if (info.LinkTarget is null) continue;
            var target = info.ResolveLinkTarget(returnFinalTarget: true)?.FullName ?? throw UnsafePath();
            // Links at .tallatia or sagas themselves are refused, and any deeper link must resolve
            // within the Saga root.
            if (index < 2 || !Inside(root, target)) throw UnsafePath();
            current = target;
        }
        // This final check also covers paths built without any link.
        if (!Inside(root, current)) throw UnsafePath();
        return current;
    }

    private static async Task<byte[]?> ReadBoundedAsync(string path, int limit, CancellationToken ct)
    {
        try
        {
            await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete,
                bufferSize: 4096, useAsync: true);
            // Here an oversized file is an error, while a missing file returns null.
            if (stream.Length > limit)
                throw new BusinessException(SagaErrorCodes.TooLarge, "Saga file exceeds the supported size limit.", logLevel: LogLevel.Warning);
            // The extra byte catches a file that grew past the limit after the Length check.
            var bytes = new byte[limit + 1];
            var size = 0;
            while (size < bytes.Length)
            {
                var read = await stream.ReadAsync(bytes.AsMemory(size), ct);
                if (read == 0) break;
                size += read;
            }
            if (size > limit)
                throw new BusinessException(SagaErrorCodes.TooLarge, "Saga file exceeds the supported size limit.", logLevel: LogLevel.Warning);
            return bytes[..size];
        }
        catch (FileNotFoundException) { return null; }
        catch (DirectoryNotFoundException) { return null; }
    }

    /// <summary>
    /// Emits no BOM and throws on invalid bytes, which ReadFileAsync relies on.
    /// </summary>
    private static readonly System.Text.UTF8Encoding StrictUtf8 = new(false, true);
    private static readonly byte[] Utf8Bom = [0xef, 0xbb, 0xbf];

    /// <summary>
    /// \z, unlike $, rejects a trailing newline; the quantifier allows 1 to 63 characters in all.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex IdPattern =
        new(@"^[a-z0-9][a-z0-9-]{0,62}\z", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
    private static readonly HashSet<string> Reserved = ["prompts", "tools", "archive", "runtime", "amendments", "revisions"];
    /// <summary>
    /// The only values accepted for the status state.
    /// </summary>
    private static readonly HashSet<string> States = ["draft", "planned", "running", "paused", "done"];
}
