/*
 * Resolves the co-author signature for a repository by trying three sources in order. First come
 * the repository's local git config keys coAuthoredBy.name and coAuthoredBy.email, then the same
 * keys in global scope, then CoAuthorSignatureConfig.Default. A blank path, or a path that git
 * does not report as a repository, goes straight to the default. The global pair is read only when
 * TryCreate does not accept the local pair.
 */
using TallaTia.Libs.Git;
using CalsaBex.DomainServices;

namespace CalsaBex.ClaudeHelper.Utils;

public static class CoAuthorSignatureResolver
{
    public static async Task<CoAuthorSignatureConfig> ResolveAsync(
        IGitClient git,
        string repositoryPath,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(git);
        // Because of short-circuit evaluation, a blank path never reaches git at all.
        if (string.IsNullOrWhiteSpace(repositoryPath)
            || !await git.IsRepositoryAsync(repositoryPath, cancellationToken).ConfigureAwait(false))
        {
            return CoAuthorSignatureConfig.Default;
        }

        var projectName = await ReadAsync(
            git,
            repositoryPath,
            "coAuthoredBy.name",
            GitConfigScope.Local,
            cancellationToken).ConfigureAwait(false);
        var projectEmail = await ReadAsync(
            git,
            repositoryPath,
            "coAuthoredBy.email",
            GitConfigScope.Local,
            cancellationToken).ConfigureAwait(false);
        if (CoAuthorSignatureConfig.TryCreate(
                projectName,
                projectEmail,
                "project",
                out var project))
        {
            return project;
        }

        var globalName = await ReadAsync(
            git,
            repositoryPath,
            "coAuthoredBy.name",
            GitConfigScope.Global,
            cancellationToken).ConfigureAwait(false);
        var globalEmail = await ReadAsync(
            git,
            repositoryPath,
            "coAuthoredBy.email",
            GitConfigScope.Global,
            cancellationToken).ConfigureAwait(false);
        return CoAuthorSignatureConfig.TryCreate(
            globalName,
            globalEmail,
            "global",
            out var global)
            ? global
            : CoAuthorSignatureConfig.Default;
    }

    private static async Task<string?> ReadAsync(
        IGitClient git,
        string repositoryPath,
        string key,
        GitConfigScope scope,
        CancellationToken cancellationToken)
    {
        var result = await git
            .GetConfigValueAsync(repositoryPath, key, scope, cancellationToken)
            .ConfigureAwait(false);
        // Any unsuccessful lookup yields null instead of its value, so a failed read is passed on
        // to TryCreate as null.
        return result.Success ? result.Value : null;
    }
}
