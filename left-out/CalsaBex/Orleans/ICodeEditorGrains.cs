/*
 * Declares four string-keyed Orleans grain contracts, one per tool, and each streams tool-specific
 * response records back to the caller as an IAsyncEnumerable. Every contract offers a command
 * stream and an edit-request stream, both taking a project, a cancellation token and an optional
 * working directory.
 */
using System.Collections.Generic;
using System.Threading;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>Per-tool streaming grain interfaces.</summary>
public interface IKimiGrain : IGrainWithStringKey
{
    /// <summary>
    /// The two-hour response timeout replaces the Orleans default, so a long-running stream is
    /// allowed up to two hours before the call times out.
    /// </summary>
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<KimiResponse> ExecuteCommandStreamAsync(string project, string command, CancellationToken ct,
        string? workingDirectory = null);

    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<KimiResponse> RunEditAsync(string project, string request, CancellationToken ct,
        string? workingDirectory = null);
}

public interface IKiroGrain : IGrainWithStringKey
{
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<KiroResponse> ExecuteCommandStreamAsync(string project, string command, CancellationToken ct,
        string? workingDirectory = null);

    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<KiroResponse> RunEditAsync(string project, string request, CancellationToken ct,
        string? workingDirectory = null);
}

public interface IGitHubCopilotGrain : IGrainWithStringKey
{
    /// <summary>
    /// Unlike the other methods, this one has no timeout attribute, so the configured default
    /// response timeout applies. It also accepts an optional model name.
    /// </summary>
    IAsyncEnumerable<GitHubCopilotResponse> ExecuteCommandStreamAsync(string project, string command,
        CancellationToken ct, string? workingDirectory = null, string? model = null);

    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<GitHubCopilotResponse> RunEditAsync(string project, string request, CancellationToken ct,
        string? workingDirectory = null);
}

public interface IHermesGrain : IGrainWithStringKey
{
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<HermesResponse> ExecuteCommandStreamAsync(string project, string command, CancellationToken ct,
        string? workingDirectory = null);

    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<HermesResponse> RunEditAsync(string project, string request, CancellationToken ct,
        string? workingDirectory = null);
}
