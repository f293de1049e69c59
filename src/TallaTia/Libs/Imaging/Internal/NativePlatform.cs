using System.Runtime.InteropServices;

namespace TallaTia.Libs.Imaging.Internal;

/// <summary>
/// The native runtime identifiers the documented matrix ships. Detection is a fast identifier check; availability
/// is probed separately by <see cref="AvifRuntime"/>.
/// </summary>
internal static class NativePlatform
{
    private static readonly string[] Supported = { "win-x64", "linux-x64", "linux-arm64", "osx-x64", "osx-arm64" };

    internal static IReadOnlyList<string> SupportedRuntimeIdentifiers => Supported;

    internal static string SupportedList => string.Join(", ", Supported);

    /// <summary>
    /// Reports the host's runtime identifier, which is not necessarily one in the supported list.
    /// </summary>
    internal static string DetectRuntimeIdentifier() => RuntimeInformation.RuntimeIdentifier;

    /// <summary>
    /// An exact, case-sensitive match. Any identifier not listed, including a more specific one,
    /// counts as unsupported.
    /// </summary>
    internal static bool IsSupported(string runtimeIdentifier) => Array.IndexOf(Supported, runtimeIdentifier) >= 0;
}
