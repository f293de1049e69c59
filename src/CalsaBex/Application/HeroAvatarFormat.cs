namespace CalsaBex.Application;

/// <summary>
/// The published hero avatar format: every avatar is stored as one AVIF file per size, and uploads are accepted
/// as PNG, JPEG, WebP or AVIF up to <see cref="MaxUploadMegabytes"/> MB.
/// </summary>
internal static class HeroAvatarFormat
{
    internal const string AvifContentType = "image/avif";
    internal const string AvifFileExtension = ".avif";
    internal const int MaxUploadMegabytes = 10;
    internal const long MaxUploadBytes = MaxUploadMegabytes * 1024L * 1024L;

    internal static readonly IReadOnlyList<int> Sizes = [64, 128, 512];

    internal static readonly IReadOnlySet<string> AcceptedUploadContentTypes =
        new HashSet<string>(["image/png", "image/jpeg", "image/webp", AvifContentType], StringComparer.OrdinalIgnoreCase);

    internal static readonly IReadOnlySet<string> AcceptedUploadExtensions =
        new HashSet<string>([".png", ".jpg", ".jpeg", ".webp", AvifFileExtension], StringComparer.OrdinalIgnoreCase);

    /// <summary>The file name of one size inside an avatar folder, e.g. "avatar-128.avif".</summary>
    internal static string BuildSizeFileName(int size) => $"avatar-{size}{AvifFileExtension}";

    internal static bool IsAvifAssetPath(string? path)
        => !string.IsNullOrWhiteSpace(path) && path.Trim().EndsWith(AvifFileExtension, StringComparison.OrdinalIgnoreCase);
}
