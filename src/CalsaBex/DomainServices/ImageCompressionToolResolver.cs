/*
 * Maps an image content type to an ordered list of compression tools that can actually be found on
 * this machine. A static table gives, for each content type, each tool's id, its candidate
 * executable names, output extension and content type, command mode and an argument builder.
 * ResolveCandidates walks that table in order and locates each tool's executable through a
 * per-instance cache backed by a PATH search. Tools whose executable is not found are dropped.
 */
using System.Collections.Concurrent;

namespace CalsaBex.DomainServices;

public class ImageCompressionToolResolver : IImageCompressionToolResolver
{
    /// <summary>
    /// Keys match case-insensitively, so "IMAGE/PNG" finds the png entry. List order is the order
    /// handed back to callers. For png, jpeg and webp, ffmpeg comes first and converts to WebP,
    /// while the other tools keep the input format. jpegoptim writes to standard output, so its
    /// builder ignores the output path.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyList<ImageCompressionToolDefinition>> ToolMatrix =
        new Dictionary<string, IReadOnlyList<ImageCompressionToolDefinition>>(StringComparer.OrdinalIgnoreCase)
        {
            ["image/png"] =
            [
                new ImageCompressionToolDefinition(
                    "ffmpeg",
                    ["ffmpeg"],
                    ".webp",
                    "image/webp",
                    ImageCompressionCommandMode.WriteToFile,
                    (inputPath, outputPath) =>
                    [
                        "-hide_banner", "-loglevel", "error", "-y", "-i", inputPath, "-an",
                        "-c:v", "libwebp", "-preset", "drawing", "-quality", "80", "-frames:v", "1", outputPath
                    ]),
                new ImageCompressionToolDefinition(
                    "optipng",
                    ["optipng"],
                    ".png",
                    "image/png",
                    ImageCompressionCommandMode.WriteToFile,
                    (inputPath, outputPath) => ["-quiet", "-o2", "-out", outputPath, inputPath]),
                new ImageCompressionToolDefinition(
                    "oxipng",
                    ["oxipng"],
                    ".png",
                    "image/png",
                    ImageCompressionCommandMode.WriteToFile,
                    (inputPath, outputPath) => ["-q", "-o", "2", "--out", outputPath, inputPath]),
                new ImageCompressionToolDefinition(
                    "pngcrush",
                    ["pngcrush"],
                    ".png",
                    "image/png",
                    ImageCompressionCommandMode.WriteToFile,
                    (inputPath, outputPath) => ["-q", inputPath, outputPath])
            ],
            ["image/jpeg"] =
            [
                new ImageCompressionToolDefinition(
                    "ffmpeg",
                    ["ffmpeg"],
                    ".webp",
                    "image/webp",
                    ImageCompressionCommandMode.WriteToFile,
                    (inputPath, outputPath) =>
                    [
                        "-hide_banner", "-loglevel", "error", "-y", "-i", inputPath, "-an",
                        "-c:v", "libwebp", "-preset", "picture", "-quality", "80", "-frames:v", "1", outputPath
                    ]),
                new ImageCompressionToolDefinition(
                    "jpegtran",
                    ["jpegtran"],
                    ".jpg",
                    "image/jpeg",
                    ImageCompressionCommandMode.WriteToFile,
                    (inputPath, outputPath) => ["-copy", "none", "-optimize", "-outfile", outputPath, inputPath]),
                new ImageCompressionToolDefinition(
                    "jpegoptim",
                    ["jpegoptim"],
                    ".jpg",
                    "image/jpeg",
                    ImageCompressionCommandMode.WriteToStandardOutput,
                    (inputPath, _) => ["--stdout", "--strip-all", inputPath])
            ],
            ["image/gif"] =
            [
                new ImageCompressionToolDefinition(
                    "gifsicle",
                    ["gifsicle"],
                    ".gif",
                    "image/gif",
                    ImageCompressionCommandMode.WriteToFile,
                    (inputPath, outputPath) => ["-O3", inputPath, "-o", outputPath])
            ],
            ["image/webp"] =
            [
                new ImageCompressionToolDefinition(
                    "ffmpeg",
                    ["ffmpeg"],
                    ".webp",
                    "image/webp",
                    ImageCompressionCommandMode.WriteToFile,
                    (inputPath, outputPath) =>
                    [
                        "-hide_banner", "-loglevel", "error", "-y", "-i", inputPath, "-an",
                        "-c:v", "libwebp", "-preset", "picture", "-quality", "75", "-frames:v", "1", outputPath
                    ])
            ]
        };

    /// <summary>
    /// Holds the result for each executable name, including null when it was not found. A tool
    /// installed after its first lookup stays invisible until a new resolver is created. Under
    /// concurrent calls GetOrAdd may run FindExecutable more than once for a name, but only one
    /// result is stored.
    /// </summary>
    private readonly ConcurrentDictionary<string, string?> _executableCache = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyList<ImageCompressionTool> ResolveCandidates(string? contentType)
    {
        // A null or unlisted content type yields an empty list rather than an error.
        if (contentType is null || !ToolMatrix.TryGetValue(contentType, out var definitions))
        {
            return Array.Empty<ImageCompressionTool>();
        }

        var resolvedTools = new List<ImageCompressionTool>(definitions.Count);

        foreach (var definition in definitions)
        {
            var executablePath = ResolveExecutablePath(definition.ExecutableNames);
            // Tools with no located executable are skipped, so a known content type can still
            // produce an empty list.
            if (string.IsNullOrWhiteSpace(executablePath))
            {
                continue;
            }

            // Carries the definition over unchanged except that the candidate names are replaced
            // by the single resolved path.
            resolvedTools.Add(new ImageCompressionTool(
                definition.ToolId,
                executablePath,
                definition.OutputExtension,
                definition.OutputContentType,
                definition.CommandMode,
                definition.BuildArguments));
        }

        return resolvedTools;
    }

    /// <summary>
    /// Tries the names in list order and returns the first that resolves, or null if none do.
    /// </summary>
    private string? ResolveExecutablePath(IReadOnlyList<string> executableNames)
    {
        foreach (var executableName in executableNames)
        {
            var resolvedPath = _executableCache.GetOrAdd(executableName, FindExecutable);
            if (!string.IsNullOrWhiteSpace(resolvedPath))
            {
                return resolvedPath;
            }
        }

        return null;
    }

    private static string? FindExecutable(string executableName)
    {
        // A rooted name that exists is returned as is. A rooted name that is missing falls through
        // to the PATH search.
        if (Path.IsPathRooted(executableName) && File.Exists(executableName))
        {
            return executableName;
        }

        var pathValue = Environment.GetEnvironmentVariable("PATH");
        // Without a PATH variable no directory is searched and the tool counts as missing.
        if (string.IsNullOrWhiteSpace(pathValue))
        {
            return null;
        }

        // Off Windows the only suffix is empty, so just the bare name is probed in each directory.
        var suffixes = OperatingSystem.IsWindows() ? GetWindowsExecutableSuffixes() : [string.Empty];
        foreach (var rawDirectory in pathValue.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            foreach (var suffix in suffixes)
            {
                // A name that already ends with the suffix is not extended, and the empty suffix
                // always matches. For example, "ffmpeg" with suffixes [".COM", ".EXE"] probes
                // dir/ffmpeg.COM and then dir/ffmpeg.EXE. PATH directories form the outer loop, so
                // the earliest directory holding any match wins.
                var fileName = executableName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
                    ? executableName
                    : $"{executableName}{suffix}";
                var candidatePath = Path.Combine(rawDirectory, fileName);

                if (File.Exists(candidatePath))
                {
                    return candidatePath;
                }
            }
        }

        return null;
    }

    private static string[] GetWindowsExecutableSuffixes()
    {
        var pathExt = Environment.GetEnvironmentVariable("PATHEXT");
        if (string.IsNullOrWhiteSpace(pathExt))
        {
            // Fallback list used when PATHEXT is unset or blank.
            return [".exe", ".cmd", ".bat"];
        }

        // Entries are trimmed and deduplicated ignoring case, so a repeated extension is not
        // probed twice per directory.
        return pathExt
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Describes a tool before its executable is located. BuildArguments receives the input path
    /// first and the output path second.
    /// </summary>
    private sealed record ImageCompressionToolDefinition(
        string ToolId,
        IReadOnlyList<string> ExecutableNames,
        string OutputExtension,
        string OutputContentType,
        ImageCompressionCommandMode CommandMode,
        Func<string, string, IReadOnlyList<string>> BuildArguments);
}
