/*
 * Bundles what is needed to launch one git process: executable, arguments, directory, timeout,
 * read-only flag and optional standard input.
 */
namespace TallaTia.Libs.Git.Internal;

internal sealed record GitProcessRequest(
    string Executable,
    IReadOnlyList<string> Arguments,
    string? WorkingDirectory,
    TimeSpan Timeout,
    bool ReadOnly,
    string? StandardInput);
