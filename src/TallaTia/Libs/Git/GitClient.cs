/*
 * Puts the git command-line tool behind the IGitClient contract. Each public operation checks its
 * arguments and the repository layout on disk, then either reads metadata directly or launches git
 * through RunAsync. RunAsync resolves the executable once through a shared Lazy, prefixes a fixed
 * config override, picks a timeout by command kind and hands the request to the process runner.
 * Process outcomes become GitResult values, with ToFailure ranking launch, timeout and exit-code
 * problems. Compound operations such as clone, commit, rebase, remove and stage-all chain several
 * git calls in a fixed order and stop at the first failure.
 */
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Git.Internal;
using System.Collections.Generic;
using System.Linq;

namespace TallaTia.Libs.Git;

/// <summary>
/// Runs the Git operations of a <see cref="IGitClient"/> contract against one configured
/// <c>git</c> executable.
///
/// Every operation is a stateless method: the outcome depends only on its arguments and the
/// filesystem/process state at call time, never on prior calls. The class keeps no mutable
/// fields and holds no native handles or connections, so any mix of calls may be issued
/// sequentially or concurrently without additional synchronization.
/// </summary>
public sealed class GitClient : IGitClient
{
    /// <summary>
    /// Supplies the timeouts, environment variables and executable path. It is read on every call
    /// and never reassigned after construction.
    /// </summary>
    private readonly GitClientOptions _options;
    /// <summary>
    /// Built from the options' environment variables unless a test injects one. Every git launch in
    /// this class goes through this single runner.
    /// </summary>
    private readonly GitProcessRunner _runner;
    /// <summary>
    /// Resolution is deferred to the first command and then shared by all later calls on this
    /// instance. A resolution without a path is cached as well, so every later command reports
    /// NotFound with the same message instead of searching again.
    /// </summary>
    private readonly Lazy<GitExecutableResolution> _executable;

    // Longest walk towards the filesystem root when looking for a .git directory. The cap
    // only stops runaway traversal on a pathological layout.
    private const int MaxAncestorLevels = 15;

    // Largest path-argument block (in characters) stage-all and unstage-all pass before
    // splitting it across several git invocations, so a single command line stays well
    // below the platform's limit.
    private const int MaxPathArgumentCharacters = 16000;

    /// <summary>
    /// Creates a client for one Git repository using the supplied options and the default
    /// <c>git</c> executable discovery.
    /// </summary>
    /// <param name="options">The repository-scoped client options.</param>
    public GitClient(GitClientOptions options) : this(options, null, null) { }

    // internal: unit tests inject a resolver backed by fake files, a fake locator, and a
    // fake process runner so the locator can be ordered deterministically and argv captured
    // without launching a real git process.
    internal GitClient(GitClientOptions options, CliExecutableResolver? resolver, GitProcessRunner? runner = null)
    {
        // Checked before anything is built, so the runner and the lazy resolver below never
        // capture a null options object.
        ArgumentNullException.ThrowIfNull(options);
        _options = options;
        // The same environment variables given to the runner are also handed to the locator below,
        // so discovery and execution see one environment.
        _runner = runner ?? new GitProcessRunner(options.EnvironmentVariables);
        var locator = new GitExecutableLocator(resolver);
        // The closure captures the configured path and environment, but the locator is not asked
        // to resolve until RunAsync first reads Value. Constructing a client therefore does not
        // trigger executable discovery.
        _executable = new Lazy<GitExecutableResolution>(() => locator.Resolve(options.GitExecutablePath, options.EnvironmentVariables));
    }

    /// <summary>
    /// Every git invocation in this class passes through here. Only commit supplies standardInput;
    /// every other caller leaves it null.
    /// </summary>
    private async Task<GitProcessOutcome> RunAsync(string? workingDirectory, IReadOnlyList<string> arguments, CommandKind kind, CancellationToken cancellationToken, string? standardInput = null)
    {
        // The first read of Value runs the locator; later reads return the cached resolution.
        var executable = _executable.Value;
        if (executable.Path is null)
        {
            // A missing executable is returned as an outcome rather than thrown, so each caller
            // maps it through its usual failure path, usually ToFailure.
            return GitProcessOutcome.NotFound(executable.Message);
        }
        // The two "-c" entries come before the subcommand, because git accepts config overrides
        // only ahead of it. core.quotepath=false makes git print non-ASCII paths literally instead
        // of as quoted octal escapes. The capacity of Count + 2 covers exactly these two entries.
        var all = new List<string>(arguments.Count + 2) { "-c", "core.quotepath=false" };
        all.AddRange(arguments);
        // Remote commands such as clone, push and pull get RemoteCommandTimeout. Read and Write
        // commands share CommandTimeout.
        var timeout = kind == CommandKind.Remote ? _options.RemoteCommandTimeout : _options.CommandTimeout;
        // The boolean flag is true only for Read commands. The runner receives the full argv,
        // starting with the two config entries.
        var request = new GitProcessRequest(executable.Path, all, workingDirectory, timeout, kind == CommandKind.Read, standardInput);
        return await _runner.RunAsync(request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Ranks the outcome's problems. An unavailable executable beats a timeout, a timeout beats a
    /// launch error, and only a normal non-zero exit uses the caller's code. For example, a clone
    /// that timed out becomes Timeout, not CloneFailed, with the timeout sentence appended to the
    /// caller's message.
    /// </summary>
    private static GitFailure ToFailure(GitProcessOutcome outcome, GitFailureCode code, string message)
    {
        if (outcome.Unavailable)
        {
            // The launch error text is preferred when present. The fallback sentence is used only
            // when the outcome carries none.
            return new GitFailure(GitFailureCode.GitUnavailable, outcome.LaunchError ?? "git was not found.");
        }
        if (outcome.TimedOut)
        {
            // Output captured before termination is kept, but no exit code is attached.
            return new GitFailure(GitFailureCode.Timeout, message + " The git process did not finish in time and was terminated.", null, outcome.StandardOutput, outcome.StandardError);
        }
        if (outcome.LaunchError is not null)
        {
            // A launch error always maps to CommandFailed, whatever code the caller passed, and
            // carries no exit code or output.
            return new GitFailure(GitFailureCode.CommandFailed, message + " " + outcome.LaunchError);
        }
        // The only branch that honours the caller's code. It carries the exit code and both
        // streams for diagnostics.
        return new GitFailure(code, message, outcome.ExitCode, outcome.StandardOutput, outcome.StandardError);
    }

    /// <summary>
    /// Shared by most public operations, so every invalid-repository failure has the same code and
    /// message shape.
    /// </summary>
    private static GitFailure InvalidRepository(string path) =>
        new(GitFailureCode.InvalidRepository, "Git repository not found or invalid: " + path);

    /// <inheritdoc/>
    public Task<GitResult<GitCloneOutcome>> EnsureCloneAsync(string remoteUrl, string targetPath, CancellationToken cancellationToken = default) =>
        EnsureCloneAsync(remoteUrl, targetPath, new GitCloneOptions(null), cancellationToken);

    /// <inheritdoc/>
    public async Task<GitResult<GitCloneOutcome>> EnsureCloneAsync(string remoteUrl, string targetPath, GitCloneOptions options, CancellationToken cancellationToken = default)
    {
        // A null options object throws, whereas missing strings are returned as InvalidArgument
        // failures.
        ArgumentNullException.ThrowIfNull(options);
        if (string.IsNullOrWhiteSpace(remoteUrl))
        {
            return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The repository remote URL is missing."));
        }
        if (string.IsNullOrWhiteSpace(targetPath))
        {
            return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The repository target path is missing."));
        }
        // Stays null when no list is given. ProtocolGuardArguments then adds nothing, and git's
        // own protocol defaults apply.
        IReadOnlyList<string>? allowed = null;
        if (options.AllowedProtocols is not null)
        {
            // Entries are trimmed and lower-cased. A null entry becomes an empty string, which
            // fails IsProtocolName below and is reported as ''. For example, [" HTTPS ", "ssh"]
            // becomes ["https", "ssh"].
            var normalized = options.AllowedProtocols.Select(protocol => protocol?.Trim().ToLowerInvariant() ?? string.Empty).ToList();
            // The elements are non-null strings, so FirstOrDefault yields null only when every
            // entry passes; an empty string is still caught.
            var invalid = normalized.FirstOrDefault(protocol => !IsProtocolName(protocol));
            if (invalid is not null)
            {
                return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.InvalidArgument, $"The allowed protocol '{invalid}' is not a valid protocol name."));
            }
            // Checked before any filesystem work, so a URL whose protocol is not allowed leaves
            // the disk untouched.
            var requestedProtocol = DeriveProtocol(remoteUrl);
            // Ordinal comparison is enough because both sides are already lower-case. An empty
            // allowed list rejects every URL here.
            if (!normalized.Contains(requestedProtocol, StringComparer.Ordinal))
            {
                return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.UnsupportedProtocol, $"The remote uses the '{requestedProtocol}' protocol, which is not in the allowed list ({string.Join(", ", normalized)}). Nothing was cloned."));
            }
            // The validated list flows into ProtocolGuardArguments, so git enforces the same list
            // during the clone itself.
            allowed = normalized;
        }
        // A relative target resolves against the process's current directory.
        var fullPath = Path.GetFullPath(targetPath);
        if (File.Exists(fullPath))
        {
            return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.CloneConflict, "The repository target path points to a file: " + fullPath));
        }
        // GetDirectoryName returns null for a filesystem root such as "/", so cloning straight
        // into a root is rejected here.
        var parent = Path.GetDirectoryName(fullPath);
        if (string.IsNullOrWhiteSpace(parent))
        {
            return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The repository target path is invalid: " + fullPath));
        }
        try
        {
            // Creates any missing ancestors and does nothing when the parent already exists.
            Directory.CreateDirectory(parent);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.CloneFailed, "Failed to prepare the repository directory '" + fullPath + "': " + ex.Message));
        }
        // An existing, empty directory that is not a repository is removed, so the next check
        // treats the target as absent and a fresh clone is attempted. A non-empty directory is
        // kept and reported as a conflict below.
        if (Directory.Exists(fullPath) && !GitRepositoryLayout.IsRepositoryRoot(fullPath) && !Directory.EnumerateFileSystemEntries(fullPath).Any())
        {
            Directory.Delete(fullPath);
        }
        // An existing repository makes the call idempotent: no network access happens, and the
        // only git process reads the local origin URL.
        if (Directory.Exists(fullPath))
        {
            if (!GitRepositoryLayout.IsRepositoryRoot(fullPath))
            {
                return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.CloneConflict, "The target directory already exists but is not a valid Git repository: " + fullPath));
            }
            // The repository root was just confirmed, so a failure here comes from reading the
            // config and is passed through unchanged.
            var existing = await GetRemoteUrlAsync(fullPath, cancellationToken).ConfigureAwait(false);
            if (!existing.Success)
            {
                return GitResult<GitCloneOutcome>.Fail(existing.Failure!);
            }
            // Equivalence of URL spellings is left to GitRemoteUrlComparer. A repository without
            // origin gets the text "(missing origin)" in the message.
            if (!GitRemoteUrlComparer.Matches(existing.Value, remoteUrl))
            {
                var found = string.IsNullOrWhiteSpace(existing.Value) ? "(missing origin)" : existing.Value;
                return GitResult<GitCloneOutcome>.Fail(new GitFailure(GitFailureCode.CloneConflict, $"The target directory already contains a different Git repository. Expected '{remoteUrl}', found '{found}'."));
            }
            // The true flag marks a reused clone; a fresh clone below reports false.
            return GitResult<GitCloneOutcome>.Ok(new GitCloneOutcome(fullPath, true));
        }
        // Runs from the parent directory with the remote timeout. The guard's "-c" entries precede
        // "clone", and "--" stops a URL beginning with "-" from being read as an option. With
        // allowed ["https"] the argv is: -c core.quotepath=false -c protocol.allow=never -c
        // protocol.https.allow=always clone --quiet -- url path.
        var result = await RunAsync(parent, [.. ProtocolGuardArguments(allowed), "clone", "--quiet", "--", remoteUrl, fullPath], CommandKind.Remote, cancellationToken).ConfigureAwait(false);
        if (result.Succeeded)
        {
            return GitResult<GitCloneOutcome>.Ok(new GitCloneOutcome(fullPath, false));
        }
        // Cleanup runs before the failure is built. It removes the target only if it does not pass
        // IsRepositoryRoot, and any deletion error is swallowed so the clone's own failure is what
        // the caller sees.
        TryDeleteIncompleteClone(fullPath);
        return GitResult<GitCloneOutcome>.Fail(ToFailure(result, GitFailureCode.CloneFailed, "Failed to clone the repository into '" + fullPath + "'."));
    }

    /// <remarks>
    /// The clone is confined to the configured protocols. <c>protocol.allow=never</c> sets the
    /// fallback policy to never, so any protocol not listed is denied, and the allowed
    /// protocols are allowed by their own specific entries.
    /// </remarks>
    private static IReadOnlyList<string> ProtocolGuardArguments(IReadOnlyList<string>? allowedProtocols)
    {
        // Null means no restriction, so nothing is added. A non-null empty list would produce only
        // the deny-all entry, but EnsureCloneAsync already rejects every URL in that case.
        if (allowedProtocols is null)
        {
            return [];
        }
        var arguments = new List<string> { "-c", "protocol.allow=never" };
        foreach (var protocol in allowedProtocols)
        {
            arguments.Add("-c");
            // Each name has passed IsProtocolName, so only letters, digits, '+', '-' and '.' end
            // up inside the config key.
            arguments.Add("protocol." + protocol + ".allow=always");
        }
        return arguments;
    }

    private static string DeriveProtocol(string remoteUrl)
    {
        var scheme = remoteUrl.IndexOf("://", StringComparison.Ordinal);
        // Requiring scheme > 0 rejects a URL that starts with "://". The prefix must also be a
        // valid protocol name to count as a scheme.
        if (scheme > 0 && IsProtocolName(remoteUrl[..scheme]))
        {
            return remoteUrl[..scheme].ToLowerInvariant();
        }
        // Reached only when there is no valid "://" scheme. For example, "abc::rest" yields "abc".
        var helper = remoteUrl.IndexOf("::", StringComparison.Ordinal);
        if (helper > 0 && IsProtocolName(remoteUrl[..helper]))
        {
            return remoteUrl[..helper].ToLowerInvariant();
        }
        // The host:path form needs a colon before any slash. In "./a:b" the slash at index 1 comes
        // first, so the result is "file".
        var colon = remoteUrl.IndexOf(':');
        var slash = remoteUrl.IndexOf('/');
        // Here a colon appears and either there is no slash or the colon comes first. For
        // "C:\repos\r" the colon is at index 1 after a letter, so the check below rejects ssh and
        // the result is "file".
        if (colon >= 0 && (slash < 0 || colon < slash))
        {
            // A leading single letter followed by the colon is a Windows drive path, not a host.
            if (colon != 1 || !char.IsAsciiLetter(remoteUrl[0]))
            {
                return "ssh";
            }
        }
        return "file";
    }

    /// <summary>
    /// A protocol name must be non-empty, start with an ASCII letter, and continue only with
    /// letters, digits, '+', '-' or '.'. "git+ssh" passes, while "1http" and "" fail.
    /// </summary>
    private static bool IsProtocolName(string value) =>
        value.Length > 0 && char.IsAsciiLetter(value[0]) && value.All(character => char.IsAsciiLetterOrDigit(character) || character is '+' or '-' or '.');

    /// <summary>
    /// Best effort: I/O and permission errors are swallowed so they cannot replace the clone
    /// failure being reported.
    /// </summary>
    private static void TryDeleteIncompleteClone(string fullPath)
    {
        try
        {
            if (Directory.Exists(fullPath) && !GitRepositoryLayout.IsRepositoryRoot(fullPath))
            {
                Directory.Delete(fullPath, true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <inheritdoc/>
    public async Task<GitResult<GitCommitOutcome>> CommitAsync(string repositoryPath, string message, CancellationToken cancellationToken = default)
    {
        // The message is checked before the repository, so an empty message on an invalid path
        // reports InvalidArgument.
        if (string.IsNullOrWhiteSpace(message))
        {
            return GitResult<GitCommitOutcome>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The commit message is null or empty."));
        }
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<GitCommitOutcome>.Fail(InvalidRepository(repositoryPath));
        }
        // "diff --cached --quiet" exits 0 when the index matches HEAD and 1 when something is
        // staged. Success here therefore means there is nothing to commit.
        var staged = await RunAsync(repositoryPath, ["diff", "--cached", "--quiet"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        if (staged.Succeeded)
        {
            return GitResult<GitCommitOutcome>.Fail(new GitFailure(GitFailureCode.NothingStaged, "No staged changes to commit."));
        }
        // Only a clean exit 1 means "changes are staged". Any other exit code, timeout or launch
        // problem stops the commit and is reported through ToFailure.
        if (staged.ExitCode != 1 || staged.TimedOut || staged.Unavailable || staged.LaunchError is not null)
        {
            return GitResult<GitCommitOutcome>.Fail(ToFailure(staged, GitFailureCode.CommandFailed, "Could not read the staged changes."));
        }
        // Calls the private reader directly because the repository root was already confirmed
        // above.
        var identity = await ReadIdentityAsync(repositoryPath, cancellationToken).ConfigureAwait(false);
        if (!identity.Success)
        {
            return GitResult<GitCommitOutcome>.Fail(identity.Failure!);
        }
        // Refused before git runs when GitIdentity reports it incomplete, so git never falls back
        // to a guessed identity.
        if (!identity.Value!.IsComplete)
        {
            return GitResult<GitCommitOutcome>.Fail(new GitFailure(GitFailureCode.IdentityNotConfigured, "Git identity is not configured. Set user.name and user.email before committing."));
        }
        // The message is verbatim, so pass --cleanup=verbatim to strip none, and --no-verify
        // so a repository hook cannot rewrite or veto it; the caller decides on the bytes.
        var commit = await RunAsync(repositoryPath, ["commit", "--quiet", "--no-verify", "--cleanup=verbatim", "-F", "-"], CommandKind.Write, cancellationToken, message).ConfigureAwait(false);
        // The message reached git on standard input through "-F -", so its length and characters
        // never pass through argv.
        if (!commit.Succeeded)
        {
            return GitResult<GitCommitOutcome>.Fail(ToFailure(commit, GitFailureCode.CommandFailed, "git commit failed."));
        }
        // A separate process reads the new HEAD. If this fails, Fail is returned even though the
        // commit was already created by the previous step.
        var sha = await RunAsync(repositoryPath, ["rev-parse", "HEAD"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        if (!sha.Succeeded)
        {
            return GitResult<GitCommitOutcome>.Fail(ToFailure(sha, GitFailureCode.CommandFailed, "The new commit could not be read."));
        }
        // rev-parse ends its output with a newline, which Trim removes. The outcome echoes the
        // message exactly as the caller passed it.
        return GitResult<GitCommitOutcome>.Ok(new GitCommitOutcome(sha.StandardOutput.Trim(), message));
    }

    /// <inheritdoc/>
    public Task<GitResult<GitSyncOutcome>> PushAsync(string repositoryPath, CancellationToken cancellationToken = default) =>
        SyncAsync(repositoryPath, ["push"], "Git push failed.", GitFailureClassifier.ClassifyPush, cancellationToken);

    /// <inheritdoc/>
    public Task<GitResult<GitSyncOutcome>> PullAsync(string repositoryPath, CancellationToken cancellationToken = default) =>
        SyncAsync(repositoryPath, ["pull", "--ff-only"], "Git pull failed.", GitFailureClassifier.ClassifyPull, cancellationToken);

    /// <inheritdoc/>
    public async Task<GitRebaseOutcome> RebaseAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        // Before any branch is known, the outcome uses "HEAD" as the current branch name.
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return RebaseFailure("HEAD", new GitFailure(GitFailureCode.InvalidRepository, "Git repository not found or invalid: " + repositoryPath));
        }
        // The branch comes from repository metadata rather than from git; when it cannot be read,
        // "HEAD" stands in.
        var currentBranch = GitRepositoryLayout.ReadHeadBranch(repositoryPath) ?? "HEAD";

        // Status runs with --untracked-files=all. Anything GitStatus reports through HasChanges
        // blocks the rebase before the network is touched.
        var status = await GetStatusAsync(repositoryPath, cancellationToken).ConfigureAwait(false);
        if (!status.Success)
        {
            return RebaseFailure(currentBranch, status.Failure!);
        }
        if (status.Value!.HasChanges)
        {
            return RebaseFailure(currentBranch, new GitFailure(GitFailureCode.WorkingTreeDirty, "Working tree is dirty. Please commit or stage your changes before rebasing."));
        }

        // When the upstream is missing, WorkingTreeClean is still reported true, because the
        // status check above passed.
        var upstream = await ReadUpstreamAsync(repositoryPath, cancellationToken).ConfigureAwait(false);
        if (upstream is null)
        {
            // Positional flags: no target branch, remote branch unavailable, working tree clean.
            return RebaseFailure(currentBranch, new GitFailure(GitFailureCode.NoUpstream, "Current branch has no configured upstream tracking branch."), null, false, true);
        }

        // "pull --rebase" uses the remote timeout. On success the outcome names the resolved
        // upstream as the target.
        var pull = await RunAsync(repositoryPath, ["pull", "--rebase"], CommandKind.Remote, cancellationToken).ConfigureAwait(false);
        if (pull.Succeeded)
        {
            return new GitRebaseOutcome { CurrentBranch = currentBranch, TargetBranch = upstream, RemoteBranchAvailable = true, WorkingTreeClean = true };
        }
        // The classifier reads stderr and stdout joined, because some messages land on either
        // stream. Any failure other than a conflict keeps the process details through ToFailure
        // with RebaseFailed.
        if (!GitFailureClassifier.LooksLikeRebaseConflict(JoinDetails(pull)))
        {
            return RebaseFailure(currentBranch, ToFailure(pull, GitFailureCode.RebaseFailed, "Git rebase failed."), upstream, true, true);
        }

        // After a conflict, "rebase --abort" runs as a Write command to restore the pre-rebase
        // state.
        var abort = await RunAsync(repositoryPath, ["rebase", "--abort"], CommandKind.Write, cancellationToken).ConfigureAwait(false);
        if (abort.Succeeded)
        {
            // The only outcome with RebaseAborted set. It carries pull's exit code, with the
            // output of both processes concatenated so nothing is lost.
            return RebaseFailure(currentBranch, new GitFailure(GitFailureCode.RebaseConflictAborted, "Rebase hit conflicts and was automatically aborted. Repository state has been restored.", pull.ExitCode, pull.StandardOutput + abort.StandardOutput, pull.StandardError + abort.StandardError), upstream, true, true, true);
        }
        // A failed abort is reported from the abort's own outcome, and RebaseAborted stays false.
        return RebaseFailure(currentBranch, ToFailure(abort, GitFailureCode.RebaseFailed, "Rebase hit conflicts and abort did not complete successfully."), upstream, true, true);
    }

    /// <inheritdoc/>
    public async Task<GitResult<GitTrackingInfo?>> GetTrackingInfoAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<GitTrackingInfo?>.Fail(InvalidRepository(repositoryPath));
        }
        // No upstream is not an error: it returns success with a null value, distinct from a
        // failed lookup.
        var upstream = await ReadUpstreamAsync(repositoryPath, cancellationToken).ConfigureAwait(false);
        if (upstream is null)
        {
            return GitResult<GitTrackingInfo?>.Ok(null);
        }
        // With --left-right --count, "HEAD...@{u}" prints two counts. The left count is commits
        // only on HEAD (ahead), the right count is commits only on the upstream (behind). For
        // example, "3\t1\n" means ahead 3, behind 1.
        var counts = await RunAsync(repositoryPath, ["rev-list", "--left-right", "--count", "HEAD...@{u}"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        if (!counts.Succeeded)
        {
            return GitResult<GitTrackingInfo?>.Fail(ToFailure(counts, GitFailureCode.CommandFailed, "Could not count commits against the upstream."));
        }
        var parts = counts.StandardOutput.Split(['\t', ' ', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries);
        // Exactly two tokens are required. NumberStyles.None rejects signs, separators and
        // embedded whitespace, so anything else becomes a format failure carrying the raw output.
        if (parts.Length != 2 || !int.TryParse(parts[0], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var ahead) || !int.TryParse(parts[1], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var behind))
        {
            return GitResult<GitTrackingInfo?>.Fail(new GitFailure(GitFailureCode.CommandFailed, "git rev-list returned an unexpected count format.", counts.ExitCode, counts.StandardOutput, counts.StandardError));
        }
        return GitResult<GitTrackingInfo?>.Ok(new GitTrackingInfo(upstream, ahead, behind));
    }

    /// <summary>
    /// Pushes or pulls the caller's current branch and reports the upstream it synchronized
    /// with, so the caller is never left guessing which branch the transfer affected.
    /// </summary>
    private async Task<GitResult<GitSyncOutcome>> SyncAsync(string repositoryPath, IReadOnlyList<string> arguments, string message, Func<string, GitFailureCode> classify, CancellationToken cancellationToken)
    {
        // Shared by push and pull. Each one supplies its own argv, fallback message and failure
        // classifier.
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<GitSyncOutcome>.Fail(InvalidRepository(repositoryPath));
        }
        // The branch reported on success comes from metadata, with "HEAD" standing in when it
        // cannot be read.
        var branch = GitRepositoryLayout.ReadHeadBranch(repositoryPath) ?? "HEAD";
        var upstream = await ReadUpstreamAsync(repositoryPath, cancellationToken).ConfigureAwait(false);
        // Checked before the remote call, so a branch without an upstream fails with NoUpstream
        // and no network access.
        if (upstream is null)
        {
            return GitResult<GitSyncOutcome>.Fail(new GitFailure(GitFailureCode.NoUpstream, "Current branch has no upstream tracking branch."));
        }
        var result = await RunAsync(repositoryPath, arguments, CommandKind.Remote, cancellationToken).ConfigureAwait(false);
        if (result.Succeeded)
        {
            return GitResult<GitSyncOutcome>.Ok(new GitSyncOutcome(branch, upstream));
        }
        // Process-level problems bypass the classifier, since there is no git output worth
        // classifying.
        if (result.TimedOut || result.Unavailable || result.LaunchError is not null)
        {
            return GitResult<GitSyncOutcome>.Fail(ToFailure(result, GitFailureCode.CommandFailed, message));
        }
        // The classifier picks the code from the joined output, and DescribeSyncFailure picks the
        // matching message. For example, a push rejected as non-fast-forward returns
        // NonFastForward. A code with no entry keeps the caller's message, such as "Git push
        // failed.".
        var failure = classify(JoinDetails(result));
        return GitResult<GitSyncOutcome>.Fail(new GitFailure(failure, DescribeSyncFailure(failure, message), result.ExitCode, result.StandardOutput, result.StandardError));
    }

    // The message states what the user meant; the failure carries the classifier's specific
    // reason, which is what callers are expected to branch on.
    private static string DescribeSyncFailure(GitFailureCode code, string message) => code switch
    {
        GitFailureCode.NoUpstream => "Current branch has no upstream tracking branch.",
        GitFailureCode.AuthenticationFailed => "Remote requires credentials that are not available without a prompt.",
        GitFailureCode.NonFastForward => "Remote rejected the update because it is not a fast-forward.",
        GitFailureCode.RemoteRejected => "Remote rejected the request.",
        GitFailureCode.FastForwardRequired => "Pull requires a merge or rebase because fast-forward only pull could not be completed.",
        _ => message,
    };

    /// <summary>
    /// Resolves the <c>@{u}</c> shorthand to the upstream branch name, or null when the
    /// current branch has none.
    /// </summary>
    private async Task<string?> ReadUpstreamAsync(string repositoryPath, CancellationToken cancellationToken)
    {
        // The command prints the short upstream name, for example "origin/main". Every
        // unsuccessful outcome, whatever its cause, becomes null.
        var result = await RunAsync(repositoryPath, ["rev-parse", "--abbrev-ref", "--symbolic-full-name", "@{u}"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        // Removes the trailing newline. Blank output is treated like no upstream, even when the
        // process succeeded.
        var upstream = result.StandardOutput.Trim();
        return result.Succeeded && upstream.Length > 0 ? upstream : null;
    }

    // Some implementations write the --abort progress to stdout rather than stderr.
    private static string JoinDetails(GitProcessOutcome outcome) =>
        string.Join(Environment.NewLine, new[] { outcome.StandardError.Trim(), outcome.StandardOutput.Trim() }.Where(part => part.Length > 0));

    /// <summary>
    /// The defaults describe the earliest failure point: no target branch, remote not reached,
    /// working tree not known clean, and no abort performed.
    /// </summary>
    private static GitRebaseOutcome RebaseFailure(string currentBranch, GitFailure failure, string? targetBranch = null, bool remoteBranchAvailable = false, bool workingTreeClean = false, bool rebaseAborted = false) =>
        new() { CurrentBranch = currentBranch, TargetBranch = targetBranch, RemoteBranchAvailable = remoteBranchAvailable, WorkingTreeClean = workingTreeClean, RebaseAborted = rebaseAborted, Failure = failure };

    /// <inheritdoc/>
    public async Task<GitResult> AddWorktreeAsync(string repositoryPath, string worktreePath, string branchName, string? baseBranch = null, CancellationToken cancellationToken = default)
    {
        // The repository is checked before the arguments, so an invalid repository wins over an
        // empty path or branch name.
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult.Fail(InvalidRepository(repositoryPath));
        }
        if (string.IsNullOrWhiteSpace(worktreePath) || string.IsNullOrWhiteSpace(branchName))
        {
            return GitResult.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The worktree path and branch name are required."));
        }
        // An existing local branch is checked out as it is; otherwise "-b" creates it from the base.
        var existing = await RunAsync(repositoryPath, ["rev-parse", "--verify", "--quiet", "refs/heads/" + branchName], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        // "rev-parse --verify --quiet" exits 0 only when the local branch exists. Any other
        // outcome, including a timeout, takes the "-b" path that creates the branch. In both forms
        // "--" keeps a worktree path that starts with "-" from being read as an option.
        List<string> arguments = existing.Succeeded
            ? ["worktree", "add", "--", worktreePath, branchName]
            : ["worktree", "add", "-b", branchName, "--", worktreePath];
        // The base is appended after the path as the new branch's start point. It is ignored when
        // an existing branch is reused. For example, an absent "feature" with base "main" gives:
        // worktree add -b feature -- path main.
        if (!existing.Succeeded && !string.IsNullOrWhiteSpace(baseBranch))
        {
            arguments.Add(baseBranch);
        }
        var result = await RunAsync(repositoryPath, arguments, CommandKind.Write, cancellationToken).ConfigureAwait(false);
        return result.Succeeded ? GitResult.Ok() : GitResult.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Failed to add worktree '" + worktreePath + "'."));
    }

    /// <inheritdoc/>
    public async Task<GitResult> RemoveWorktreeAsync(string repositoryPath, string worktreePath, CancellationToken cancellationToken = default)
    {
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult.Fail(InvalidRepository(repositoryPath));
        }
        // Whether the worktree may be removed, for example with local changes, is decided by git.
        // A refusal surfaces as CommandFailed with git's output attached.
        var result = await RunAsync(repositoryPath, ["worktree", "remove", "--", worktreePath], CommandKind.Write, cancellationToken).ConfigureAwait(false);
        return result.Succeeded ? GitResult.Ok() : GitResult.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Failed to remove worktree '" + worktreePath + "'."));
    }

    /// <inheritdoc/>
    public async Task<GitResult<GitRemoveOutcome>> RemoveRepositoryAsync(string repositoryPath, GitRemoveOptions? options = null, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            return GitResult<GitRemoveOutcome>.Fail(new GitFailure(GitFailureCode.InvalidRepository, "The repository path is missing."));
        }
        // The trailing separator is trimmed, so "/x/repo/" and "/x/repo" behave the same. The
        // separator of a bare root is kept, so the root comparison below still matches.
        var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(repositoryPath));
        if (RefuseUnlessStandaloneRoot(fullPath) is { } refusal)
        {
            return GitResult<GitRemoveOutcome>.Fail(refusal);
        }

        // Force skips only the dirty and unpushed checks. The standalone-root checks above always
        // run.
        if (options?.Force != true && await RefuseUnlessSafeToRemoveAsync(fullPath, cancellationToken).ConfigureAwait(false) is { } unsafeToRemove)
        {
            return GitResult<GitRemoveOutcome>.Fail(unsafeToRemove);
        }

        try
        {
            // Deletion runs on the thread pool. Cancellation is observed between entries, so a
            // cancelled removal can leave part of the tree behind, and OperationCanceledException
            // propagates uncaught.
            await Task.Run(() => DeleteTree(new DirectoryInfo(fullPath), cancellationToken), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The message warns that deletion may be partial, because DeleteTree works entry by
            // entry.
            return GitResult<GitRemoveOutcome>.Fail(new GitFailure(GitFailureCode.RemoveFailed, "Failed to remove the repository at '" + fullPath + "'; part of it may already be deleted. " + ex.Message));
        }
        return GitResult<GitRemoveOutcome>.Ok(new GitRemoveOutcome(fullPath));
    }

    /// <summary>
    /// Confirms the path is a real directory with its own standalone <c>.git</c> directory, so
    /// a path nested inside another checkout or a repository with a linked <c>.git</c> file is
    /// never removed.
    /// </summary>
    private static GitFailure? RefuseUnlessStandaloneRoot(string fullPath)
    {
        // The comparison ignores case, so a root written in either case, such as "c:\" for "C:\",
        // is still refused.
        if (string.Equals(fullPath, Path.GetPathRoot(fullPath), StringComparison.OrdinalIgnoreCase))
        {
            return new GitFailure(GitFailureCode.InvalidRepository, "Refusing to remove a filesystem root: " + fullPath);
        }
        var root = new DirectoryInfo(fullPath);
        if (!root.Exists)
        {
            return new GitFailure(GitFailureCode.InvalidRepository, "Repository directory not found: " + fullPath);
        }
        // Checked on the path itself before anything inside is inspected, so a link's target is
        // never examined or deleted.
        if (IsLink(root))
        {
            return new GitFailure(GitFailureCode.InvalidRepository, "Refusing to remove a link; remove its target instead: " + fullPath);
        }
        var metadata = new DirectoryInfo(Path.Combine(fullPath, ".git"));
        // The .git entry must be a real directory. A .git file, as in linked worktrees, fails
        // Exists for a DirectoryInfo and is refused, as is a .git that is itself a link.
        if (!metadata.Exists || IsLink(metadata) || !GitRepositoryLayout.IsRepositoryRoot(fullPath))
        {
            return new GitFailure(GitFailureCode.InvalidRepository, "Refusing to remove a path that is not the root of a standalone repository (its .git must be a directory): " + fullPath);
        }
        return null;
    }

    /// <summary>
    /// Inspects <c>status</c>, HEAD and the upstream tracking branch, refusing whenever the
    /// result is inconclusive, the working tree is dirty, or HEAD has no upstream or is
    /// ahead of it.
    /// </summary>
    private async Task<GitFailure?> RefuseUnlessSafeToRemoveAsync(string fullPath, CancellationToken cancellationToken)
    {
        // PathOutsideRepository is returned only by the staging operations, after the working
        // directory was checked; the probe reports an unusable repository as InvalidRepository.
        var probe = await ProbeDirtyAsync(fullPath, cancellationToken).ConfigureAwait(false);
        // Failures from the probe, such as an invalid repository, are passed through unchanged.
        if (!probe.Success)
        {
            return probe.Failure;
        }
        var state = probe.Value!;
        // An inconclusive probe means git status did not complete. The probe's message is appended
        // so the reason survives.
        if (!state.IsConclusive)
        {
            return new GitFailure(GitFailureCode.CommandFailed, "Refusing to remove '" + fullPath + "' because its state could not be determined. " + state.Message);
        }
        if (state.HasChanges)
        {
            return new GitFailure(GitFailureCode.WorkingTreeDirty, "Refusing to remove '" + fullPath + "' with uncommitted changes. Use force to remove it anyway.");
        }
        if (state.Tracking is null)
        {
            // No tracking information means no upstream branch or a detached HEAD, and either
            // way commits on HEAD may not be on the remote.
            return new GitFailure(GitFailureCode.UnpushedCommits, "Refusing to remove '" + fullPath + "' because its HEAD has no upstream branch or is detached. Use force to remove it anyway.");
        }
        // Only commits ahead of the upstream block removal; being behind loses nothing locally.
        if (state.Tracking.Ahead > 0)
        {
            return new GitFailure(GitFailureCode.UnpushedCommits, $"Refusing to remove '{fullPath}' because {state.Tracking.Ahead} commit(s) are not on {state.Tracking.Upstream}. Use force to remove it anyway.");
        }
        return null;
    }

    /// <summary>
    /// Deletes the directory and everything under it, bottom-up, so read-only files (the Git
    /// pack files on Windows) and nested links are handled. It deliberately does not use
    /// <see cref="DirectoryInfo.Delete(bool)"/>, so that a link is removed itself rather than
    /// followed into its target. Ordinary directories and files are reset to writable so the
    /// delete succeeds on the platforms where read-only state blocks it.
    /// </summary>
    private static void DeleteTree(DirectoryInfo directory, CancellationToken cancellationToken)
    {
        FileSystemInfo[] entries;
        try
        {
            // Listing errors are rewrapped with the directory's path, so the caller's IOException
            // filter catches them with context.
            entries = directory.GetFileSystemInfos();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new IOException("Could not list '" + directory.FullName + "': " + ex.Message, ex);
        }
        foreach (var entry in entries)
        {
            // Checked before every entry and again before the directory itself, so cancellation
            // stops between deletions.
            cancellationToken.ThrowIfCancellationRequested();
            // Only real directories are recursed into. A link to a directory falls to DeleteEntry,
            // which removes the link and not its contents.
            if (entry is DirectoryInfo child && !IsLink(child))
            {
                DeleteTree(child, cancellationToken);
            }
            else
            {
                DeleteEntry(entry);
            }
        }
        cancellationToken.ThrowIfCancellationRequested();
        // Runs last, after all children are gone, because a directory must be empty to be deleted
        // this way.
        DeleteEntry(directory);
    }

    private static void DeleteEntry(FileSystemInfo entry)
    {
        try
        {
            // The read-only flag is cleared only on entries that are not links. A link is deleted
            // as it is.
            if (!IsLink(entry) && (entry.Attributes & FileAttributes.ReadOnly) != 0)
            {
                entry.Attributes &= ~FileAttributes.ReadOnly;
            }
            entry.Delete();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Wrapped as IOException so RemoveRepositoryAsync's filter handles it, with the
            // failing entry's path in the message.
            throw new IOException("Could not delete '" + entry.FullName + "': " + ex.Message, ex);
        }
    }

    /// <summary>
    /// True for a directory symbolic link, a file symbolic link, or a directory junction,
    /// whether it points at a directory or a file and whether or not its target still exists.
    /// Either a <see cref="FileSystemInfo.LinkTarget"/> or the reparse-point attribute marks
    /// the entry as a link.
    /// </summary>
    private static bool IsLink(FileSystemInfo entry) =>
        entry.LinkTarget is not null || (entry.Attributes & FileAttributes.ReparsePoint) != 0;

    /// <inheritdoc/>
    public Task<bool> IsRepositoryAsync(string path, CancellationToken cancellationToken = default)
    {
        // The check itself is synchronous, so cancellation is observed only on entry.
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(GitRepositoryLayout.IsRepositoryRoot(path));
    }

    /// <inheritdoc/>
    public Task<GitResult<string>> FindRepositoryRootAsync(string path, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (string.IsNullOrWhiteSpace(path))
        {
            // Returned without starting a task, because the check needs no filesystem access.
            return Task.FromResult(GitResult<string>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The path is null or empty.")));
        }
        return Task.Run(() =>
        {
            // A relative path resolves against the process's current directory.
            var full = Path.GetFullPath(path);
            // A file path, or one that does not exist, starts the walk at its containing
            // directory.
            var directory = Directory.Exists(full) ? full : Path.GetDirectoryName(full);
            // Checks the starting directory and its ancestors, at most MaxAncestorLevels of them,
            // and stops early at the root, where GetDirectoryName returns null. For example,
            // /a/b/c/f.txt checks /a/b/c, /a/b, /a and /.
            for (var level = 0; level < MaxAncestorLevels && !string.IsNullOrEmpty(directory); level++, directory = Path.GetDirectoryName(directory))
            {
                // Only a .git directory counts here; a .git file does not end the walk.
                if (Directory.Exists(Path.Combine(directory, ".git")))
                {
                    return GitResult<string>.Ok(directory);
                }
            }
            // The message repeats the caller's original path, not the resolved one.
            return GitResult<string>.Fail(new GitFailure(GitFailureCode.InvalidRepository, "No .git directory found for path: " + path));
        }, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<GitResult<string?>> GetRemoteUrlAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<string?>.Fail(InvalidRepository(repositoryPath));
        }
        // --local limits the lookup to the repository's own config file.
        var result = await RunAsync(repositoryPath, ["config", "--local", "--get", "remote.origin.url"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        if (result.Succeeded)
        {
            // Only line endings are trimmed; any other surrounding whitespace in the URL is kept.
            return GitResult<string?>.Ok(result.StandardOutput.TrimEnd('\r', '\n'));
        }
        // Exit code 1 means the value is unset.
        if (!result.TimedOut && !result.Unavailable && result.LaunchError is null && result.ExitCode == 1)
        {
            return GitResult<string?>.Ok(null);
        }
        return GitResult<string?>.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Could not read the origin remote URL."));
    }

    /// <inheritdoc/>
    public async Task<GitResult<string?>> GetConfigValueAsync(string repositoryPath, string key, GitConfigScope scope, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return GitResult<string?>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The configuration key is null or empty."));
        }
        // Maps the two supported scopes. Any other enum value yields null and is rejected below.
        var scopeOption = scope switch
        {
            GitConfigScope.Local => "--local",
            GitConfigScope.Global => "--global",
            _ => null,
        };
        if (scopeOption is null)
        {
            return GitResult<string?>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The configuration scope must be local or global."));
        }
        // Checked after the arguments, so a bad key or scope is reported ahead of a bad
        // repository. A global lookup still needs a valid repository, because git runs inside it.
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<string?>.Fail(InvalidRepository(repositoryPath));
        }
        var result = await RunAsync(repositoryPath, ["config", scopeOption, "--get", key], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        if (result.Succeeded)
        {
            // As with the origin URL, only line endings are trimmed from the value.
            return GitResult<string?>.Ok(result.StandardOutput.TrimEnd('\r', '\n'));
        }
        // Exit code 1 means the value is unset.
        if (!result.TimedOut && !result.Unavailable && result.LaunchError is null && result.ExitCode == 1)
        {
            return GitResult<string?>.Ok(null);
        }
        return GitResult<string?>.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Could not read configuration key '" + key + "'."));
    }

    /// <summary>
    /// Reads the effective Git identity.
    /// </summary>
    /// <remarks>
    /// Each key is resolved from the local scope, then the global scope, so
    /// <see cref="GitIdentity.UserName"/>/<see cref="GitIdentity.UserEmail"/> may come from
    /// different scopes. <c>--show-scope</c> lets one parse tell where each key was found
    /// without a second process.
    /// </remarks>
    public async Task<GitResult<GitIdentity>> GetIdentityAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        // Public entry point; it adds the repository check that the private reader skips.
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<GitIdentity>.Fail(InvalidRepository(repositoryPath));
        }
        return await ReadIdentityAsync(repositoryPath, cancellationToken).ConfigureAwait(false);
    }

    private async Task<GitResult<GitIdentity>> ReadIdentityAsync(string repositoryPath, CancellationToken cancellationToken)
    {
        // "--show-scope --list -z" emits every visible setting as NUL-separated pairs: a scope
        // name, then "key\nvalue".
        var result = await RunAsync(repositoryPath, ["config", "--show-scope", "--list", "-z"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        if (!result.Succeeded)
        {
            // A config read that fails is an error, unlike a missing user.name or user.email,
            // which only leaves that field empty.
            return GitResult<GitIdentity>.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Could not read the git identity."));
        }
        var values = ParseScopedConfig(result.StandardOutput);
        // Each key is resolved on its own, so the name and email may come from different scopes.
        var (name, nameScope) = Resolve(values, "user.name");
        var (email, emailScope) = Resolve(values, "user.email");
        return GitResult<GitIdentity>.Ok(new GitIdentity(name, nameScope, email, emailScope));
    }

    /// <summary>
    /// Reads the symbolic HEAD from the repository metadata rather than from Git.
    /// </summary>
    public Task<GitResult<string>> GetCurrentBranchAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        // The branch is read from metadata with no git process, so cancellation is observed only
        // on entry.
        cancellationToken.ThrowIfCancellationRequested();
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return Task.FromResult(GitResult<string>.Fail(InvalidRepository(repositoryPath)));
        }
        // A null from the metadata reader becomes a failure rather than a "HEAD" placeholder,
        // unlike the rebase and sync paths.
        var name = GitRepositoryLayout.ReadHeadBranch(repositoryPath);
        return Task.FromResult(name is null
            ? GitResult<string>.Fail(new GitFailure(GitFailureCode.CommandFailed, "HEAD could not be read."))
            : GitResult<string>.Ok(name));
    }

    /// <inheritdoc />
    public async Task<GitResult<bool>> BranchExistsAsync(string repositoryPath, string branchName, CancellationToken cancellationToken = default)
    {
        // An empty name cannot exist and is not worth spawning a process for.
        if (string.IsNullOrWhiteSpace(branchName))
        {
            return GitResult<bool>.Ok(false);
        }
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<bool>.Fail(InvalidRepository(repositoryPath));
        }
        // Matches either namespace so a remote-tracking branch names a usable mainline/base
        // branch too.
        var probe = await RunAsync(repositoryPath, ["for-each-ref", "--format=%(refname)", "refs/heads", "refs/remotes"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        // Any probe problem is reported as a failure, not as "branch absent".
        if (!probe.Succeeded)
        {
            return GitResult<bool>.Fail(ToFailure(probe, GitFailureCode.CommandFailed, "Could not list branches."));
        }
        // Lines are split and trimmed, and the branch exists when any ref matches.
        return GitResult<bool>.Ok(probe.StandardOutput
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(refName => MatchesBranchName(refName, branchName)));
    }

    /// <summary>
    /// Compares a full ref name against a bare branch name, accepting either the exact local
    /// branch or a remote-tracking path whose own name, or the part after its remote, is it.
    /// The latter covers both <c>refs/remotes/origin/feature</c> (published as
    /// <c>origin/feature</c>) and, since a branch name may contain slashes,
    /// <c>refs/remotes/origin/feed/main</c> (published as <c>origin/feed/main</c>) — there
    /// the remainder begins after the first slash, so the bare branch name is still recovered.
    /// </summary>
    private static bool MatchesBranchName(string refName, string branchName)
    {
        const string localPrefix = "refs/heads/";
        const string remotePrefix = "refs/remotes/";
        // A local branch matches only by exact, case-sensitive name after "refs/heads/".
        if (refName.StartsWith(localPrefix, StringComparison.Ordinal))
        {
            return string.Equals(refName[localPrefix.Length..], branchName, StringComparison.Ordinal);
        }
        if (!refName.StartsWith(remotePrefix, StringComparison.Ordinal))
        {
            return false;
        }
        var published = refName[remotePrefix.Length..];
        // The remote-qualified form matches too, so "origin/feature" finds
        // refs/remotes/origin/feature.
        if (string.Equals(published, branchName, StringComparison.Ordinal))
        {
            return true;
        }
        var separator = published.IndexOf('/');
        // Requiring text after the first slash rejects a bare "origin/". For
        // refs/remotes/origin/feed/main and the name "feed/main", the separator sits at index 6
        // and the remainder is "feed/main", which matches.
        return separator >= 0 && separator < published.Length - 1 && string.Equals(published[(separator + 1)..], branchName, StringComparison.Ordinal);
    }

    /// <inheritdoc />
    public async Task<GitResult<bool>> IsBranchNameValidAsync(string repositoryPath, string branchName, CancellationToken cancellationToken = default)
    {
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<bool>.Fail(InvalidRepository(repositoryPath));
        }
        // Surrounding whitespace is trimmed before validation, so "  feature  " is checked as
        // "feature". A null or blank name is simply invalid.
        var candidate = branchName?.Trim();
        if (string.IsNullOrEmpty(candidate))
        {
            return GitResult<bool>.Ok(false);
        }
        // check-ref-format validates the full refs/heads/<name> form. Exit 1 means "not a
        // valid reference name"; any other failure means the check itself could not run.
        var result = await RunAsync(repositoryPath, ["check-ref-format", "refs/heads/" + candidate], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        // Exit 0 means git accepts refs/heads/<name> as a reference name.
        if (result.Succeeded)
        {
            return GitResult<bool>.Ok(true);
        }
        if (!result.TimedOut && !result.Unavailable && result.LaunchError is null && result.ExitCode == 1)
        {
            return GitResult<bool>.Ok(false);
        }
        return GitResult<bool>.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Could not validate the branch name."));
    }

    private static Dictionary<(GitConfigScope Scope, string Key), string> ParseScopedConfig(string output)
    {
        var values = new Dictionary<(GitConfigScope, string), string>();
        var tokens = output.Split('\0', StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i + 1 < tokens.Length; i += 2)
        {
            // Only local and global entries are kept; system and any other scopes are skipped. The
            // index still advances by two, so the pairing stays aligned.
            var scope = tokens[i] switch { "local" => GitConfigScope.Local, "global" => GitConfigScope.Global, _ => GitConfigScope.None };
            if (scope == GitConfigScope.None)
            {
                continue;
            }
            // Splits at the first newline. Config keys contain no newline, so the value keeps any
            // newlines of its own.
            var content = tokens[i + 1];
            var newline = content.IndexOf('\n');
            var key = newline < 0 ? content : content[..newline];
            // A key listed without a newline, such as a bare boolean, gets an empty value.
            var value = newline < 0 ? string.Empty : content[(newline + 1)..];
            // A key repeated in the same scope keeps the last value listed.
            values[(scope, key)] = value;
        }
        return values;
    }

    private static (string? Value, GitConfigScope Scope) Resolve(IReadOnlyDictionary<(GitConfigScope, string), string> values, string key)
    {
        // Local wins over global. A blank value is skipped, so an empty local user.name falls back
        // to the global one.
        foreach (var scope in new[] { GitConfigScope.Local, GitConfigScope.Global })
        {
            if (values.TryGetValue((scope, key), out var value) && !string.IsNullOrWhiteSpace(value))
            {
                return (value, scope);
            }
        }
        // When neither scope has a non-blank value, the field is null and its scope None.
        return (null, GitConfigScope.None);
    }

    /// <inheritdoc/>
    public Task<GitResult<IReadOnlyList<string>>> ScanForRepositoriesAsync(string rootPath, GitScanOptions? options = null, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(rootPath))
        {
            // Returned without starting a task.
            return Task.FromResult(GitResult<IReadOnlyList<string>>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The root path is null or empty.")));
        }
        // Default options are used when the caller passes none.
        var effective = options ?? new GitScanOptions(3, true, null, 1000);
        return Task.Run(() =>
        {
            // Existence is checked inside the task, so a missing root is reported as
            // InvalidArgument.
            if (!Directory.Exists(rootPath))
            {
                return GitResult<IReadOnlyList<string>>.Fail(new GitFailure(GitFailureCode.InvalidArgument, "The root path does not exist: " + rootPath));
            }
            var repositories = new List<string>();
            // The patterns are copied into an array once and shared by every level of the
            // recursion.
            var excluded = (effective.ExcludePatterns ?? Array.Empty<string>()).ToArray();
            // The root itself is depth 0 and may be reported if it contains .git.
            ScanDirectory(rootPath, 0, effective, excluded, repositories, cancellationToken);
            return GitResult<IReadOnlyList<string>>.Ok(repositories);
        }, cancellationToken);
    }

    private static void ScanDirectory(string currentPath, int depth, GitScanOptions options, string[] excluded, List<string> repositories, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // A directory with a .git directory is recorded and not descended into, so
            // repositories nested inside it are not reported.
            if (Directory.Exists(Path.Combine(currentPath, ".git")))
            {
                repositories.Add(currentPath);
                return;
            }
            // With MaxDepth 3, directories at depth 3 are still checked for .git, but their
            // subfolders are not listed.
            if (depth >= options.MaxDepth)
            {
                return;
            }
            var folders = 0;
            foreach (var folder in Directory.GetDirectories(currentPath))
            {
                // The cap counts only folders actually descended into. Once it is reached, the
                // remaining siblings at this level are skipped.
                if (folders >= options.MaxFoldersPerLevel)
                {
                    return;
                }
                var name = Path.GetFileName(folder);
                // A name starting with a dot counts as hidden. This also skips .git itself, which
                // the check above has already handled.
                if (options.ExcludeHidden && name.StartsWith('.'))
                {
                    continue;
                }
                // Exclusion is an exact, case-sensitive name match; patterns are not treated as
                // wildcards.
                if (excluded.Any(pattern => string.Equals(name, pattern, StringComparison.Ordinal)))
                {
                    continue;
                }
                folders++;
                ScanDirectory(folder, depth + 1, options, excluded, repositories, cancellationToken);
            }
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            // Unreadable directories are skipped rather than failing the whole scan.
        }
    }

    /// <inheritdoc/>
    public async Task<GitResult> StageAsync(string repositoryPath, string path, CancellationToken cancellationToken = default)
    {
        // The repository is checked before the path.
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult.Fail(InvalidRepository(repositoryPath));
        }
        // The path is converted to repository-relative, forward-slash form. Paths outside the
        // repository, and the root itself, fail here before git runs.
        var relative = ResolveRelativePath(repositoryPath, path, out var failure);
        if (relative is null)
        {
            return GitResult.Fail(failure!);
        }
        // --literal-pathspecs keeps "$(...)", "{a,b}" and a leading ":" from being interpreted,
        // and "--" keeps a leading "-" from being read as an option.
        var result = await RunAsync(repositoryPath, ["--literal-pathspecs", "add", "-A", "--", relative], CommandKind.Write, cancellationToken).ConfigureAwait(false);
        // "-A" also stages deletions and untracked files at that path.
        return result.Succeeded ? GitResult.Ok() : GitResult.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Failed to stage '" + relative + "'."));
    }

    /// <inheritdoc/>
    public async Task<GitResult> UnstageAsync(string repositoryPath, string path, CancellationToken cancellationToken = default)
    {
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult.Fail(InvalidRepository(repositoryPath));
        }
        // Uses the same path rules as staging.
        var relative = ResolveRelativePath(repositoryPath, path, out var failure);
        if (relative is null)
        {
            return GitResult.Fail(failure!);
        }
        // "reset <pathspec>" confines itself to the given paths.
        var result = await RunAsync(repositoryPath, ["--literal-pathspecs", "reset", "-q", "--", relative], CommandKind.Write, cancellationToken).ConfigureAwait(false);
        // The failure message names the repository-relative path, not the caller's original
        // spelling.
        return result.Succeeded ? GitResult.Ok() : GitResult.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Failed to unstage '" + relative + "'."));
    }

    /// <inheritdoc/>
    public async Task<GitResult<string>> GetDiffAsync(string repositoryPath, string path, bool staged, CancellationToken cancellationToken = default)
    {
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<string>.Fail(InvalidRepository(repositoryPath));
        }
        var relative = ResolveRelativePath(repositoryPath, path, out var failure);
        if (relative is null)
        {
            return GitResult<string>.Fail(failure!);
        }
        // With staged, the index is compared against HEAD; without it, the working tree is
        // compared against the index.
        string[] arguments = staged
            ? ["--literal-pathspecs", "diff", "--cached", "--", relative]
            : ["--literal-pathspecs", "diff", "--", relative];
        var result = await RunAsync(repositoryPath, arguments, CommandKind.Read, cancellationToken).ConfigureAwait(false);
        // The raw patch text is returned as is, and is empty when the path has no differences.
        return result.Succeeded ? GitResult<string>.Ok(result.StandardOutput) : GitResult<string>.Fail(ToFailure(result, GitFailureCode.CommandFailed, "Failed to diff '" + relative + "'."));
    }

    /// <inheritdoc/>
    public async Task<GitResult<int>> StageAllAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        // GetStatusAsync also performs the repository check, and its failure is passed through.
        var status = await GetStatusAsync(repositoryPath, cancellationToken).ConfigureAwait(false);
        if (!status.Success)
        {
            return GitResult<int>.Fail(status.Failure!);
        }
        // Which entries need staging is decided by the parser from the status entries.
        var targets = GitPorcelainV2Parser.StageAllTargets(status.Value!.Entries);
        if (targets.Count == 0)
        {
            return GitResult<int>.Ok(0);
        }
        var failure = await RunInBatchesAsync(repositoryPath, ["add", "-A", "--"], targets, "Failed to stage all changes.", cancellationToken).ConfigureAwait(false);
        // The count is the number of path arguments passed to git.
        return failure is null ? GitResult<int>.Ok(targets.Count) : GitResult<int>.Fail(failure);
    }

    /// <inheritdoc/>
    public async Task<GitResult<int>> UnstageAllAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        var status = await GetStatusAsync(repositoryPath, cancellationToken).ConfigureAwait(false);
        if (!status.Success)
        {
            return GitResult<int>.Fail(status.Failure!);
        }
        // Unstage targets come from the same status entries, filtered by the parser's own rule.
        var targets = GitPorcelainV2Parser.UnstageAllTargets(status.Value!.Entries);
        if (targets.Count == 0)
        {
            return GitResult<int>.Ok(0);
        }
        var failure = await RunInBatchesAsync(repositoryPath, ["reset", "-q", "--"], targets, "Failed to unstage all changes.", cancellationToken).ConfigureAwait(false);
        // Returns the number of paths on success, like StageAllAsync.
        return failure is null ? GitResult<int>.Ok(targets.Count) : GitResult<int>.Fail(failure);
    }

    /// <summary>
    /// Runs <paramref name="command"/> once per batch so no single argv exceeds the path
    /// budget, and stops at the first failing batch.
    /// </summary>
    private async Task<GitFailure?> RunInBatchesAsync(string repositoryPath, IReadOnlyList<string> command, IReadOnlyList<string> paths, string message, CancellationToken cancellationToken)
    {
        var batch = new List<string>();
        var characters = 0;
        foreach (var path in paths)
        {
            // Each path costs its length plus one separator. A batch is flushed before adding a
            // path that would push it past the limit, while the first path of a batch is always
            // accepted. For example, paths of 9000 and 8000 characters: the first brings the total
            // to 9001, and 9001 + 8000 exceeds 16000, so the first runs alone.
            if (batch.Count > 0 && characters + path.Length > MaxPathArgumentCharacters)
            {
                if (await RunBatchAsync(repositoryPath, command, batch, message, cancellationToken).ConfigureAwait(false) is { } failure)
                {
                    // Batches that already ran stay applied; only the remaining ones are skipped.
                    return failure;
                }
                batch.Clear();
                characters = 0;
            }
            batch.Add(path);
            characters += path.Length + 1;
        }
        // Sends the last partial batch, or returns null when every path was already sent.
        return batch.Count == 0
            ? null
            : await RunBatchAsync(repositoryPath, command, batch, message, cancellationToken).ConfigureAwait(false);
    }

    private async Task<GitFailure?> RunBatchAsync(string repositoryPath, IReadOnlyList<string> command, IReadOnlyList<string> batch, string message, CancellationToken cancellationToken)
    {
        // --literal-pathspecs goes before the subcommand. The command already ends with "--", so
        // every path is taken as a literal path.
        var all = new List<string>(command.Count + batch.Count + 1) { "--literal-pathspecs" };
        all.AddRange(command);
        all.AddRange(batch);
        var result = await RunAsync(repositoryPath, all, CommandKind.Write, cancellationToken).ConfigureAwait(false);
        return result.Succeeded ? null : ToFailure(result, GitFailureCode.CommandFailed, message);
    }

    /// <summary>
    /// Converts a path the caller holds (repository-relative or absolute) into the
    /// forward-slash repository-relative form git pathspecs require, rejecting anything that
    /// escapes the repository. The repository root itself is rejected because it is not a
    /// single stageable path.
    /// </summary>
    private static string? ResolveRelativePath(string repositoryPath, string path, out GitFailure? failure)
    {
        // Cleared first so that every successful return leaves failure null.
        failure = null;
        if (string.IsNullOrWhiteSpace(path))
        {
            failure = new GitFailure(GitFailureCode.InvalidArgument, "The path is null or empty.");
            return null;
        }
        // Relative paths are anchored at the repository root, while absolute paths are used as
        // given. For a repository at /r, "src/a.cs" becomes "src/a.cs".
        var root = Path.GetFullPath(repositoryPath);
        var full = Path.IsPathRooted(path) ? Path.GetFullPath(path) : Path.GetFullPath(Path.Combine(root, path));
        var relative = Path.GetRelativePath(root, full);
        // Escapes show up as a rooted result (for example, another drive), as ".." or as a "../"
        // prefix. Both separators are checked because the relative form uses the platform's
        // separator. For example, "../x" from /r is rejected.
        if (Path.IsPathRooted(relative) || relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || relative.StartsWith("../", StringComparison.Ordinal))
        {
            failure = new GitFailure(GitFailureCode.PathOutsideRepository, "The path is outside the repository: " + path);
            return null;
        }
        // "." means the path resolved to the repository root itself.
        if (relative == ".")
        {
            failure = new GitFailure(GitFailureCode.InvalidArgument, "The repository root cannot be used as a single path. Use StageAll or UnstageAll.");
            return null;
        }
        // Backslashes become forward slashes, the separator git pathspecs use.
        return relative.Replace('\\', '/');
    }

    /// <summary>
    /// Uses <c>--no-optional-locks</c> so managed flows can poll repository state without
    /// refreshing the stat cache from disk, which is what otherwise contends with a
    /// simultaneous write.
    /// </summary>
    public async Task<GitResult<GitDirtyProbe>> ProbeDirtyAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<GitDirtyProbe>.Fail(InvalidRepository(repositoryPath));
        }
        // The branch is read from metadata before git runs, so it is reported even when status
        // fails.
        var branch = GitRepositoryLayout.ReadHeadBranch(repositoryPath);
        // "normal" folds untracked directories into one entry, which is enough for a yes/no dirty
        // check. --branch adds the header that ToTracking reads.
        var result = await RunAsync(repositoryPath, ["--no-optional-locks", "status", "--porcelain=v2", "-z", "--branch", "--untracked-files=normal"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        if (!result.Succeeded)
        {
            // Fail safe: an inconclusive probe must never count as "clean", and the reason
            // has to survive so the caller can hand the user an actionable message.
            return GitResult<GitDirtyProbe>.Ok(new GitDirtyProbe(false, branch, false, "git status did not complete, so the working tree state is unknown."));
        }
        var parsed = GitPorcelainV2Parser.Parse(result.StandardOutput);
        // Dirty means the parser found at least one entry. Tracking is attached only when the
        // header carried an upstream with both counts.
        return GitResult<GitDirtyProbe>.Ok(new GitDirtyProbe(parsed.Entries.Count > 0, branch, true, null, ToTracking(parsed)));
    }

    /// <inheritdoc/>
    public async Task<GitResult<GitStatus>> GetStatusAsync(string repositoryPath, CancellationToken cancellationToken = default)
    {
        if (!GitRepositoryLayout.IsRepositoryRoot(repositoryPath))
        {
            return GitResult<GitStatus>.Fail(InvalidRepository(repositoryPath));
        }
        // --untracked-files=all enumerates individual untracked files instead of the default
        // "normal" which folds them into one directory entry; staging works on paths, so
        // folding would make the listing disagree with what staging changes.
        var result = await RunAsync(repositoryPath, ["--no-optional-locks", "status", "--porcelain=2", "-z", "--branch", "--untracked-files=all"], CommandKind.Read, cancellationToken).ConfigureAwait(false);
        if (!result.Succeeded)
        {
            return GitResult<GitStatus>.Fail(ToFailure(result, GitFailureCode.CommandFailed, "git status failed."));
        }
        // The parsed entries are returned unchanged.
        var parsed = GitPorcelainV2Parser.Parse(result.StandardOutput);
        // The branch is taken from metadata first, then from the porcelain branch header, and
        // finally falls back to "HEAD".
        var branch = GitRepositoryLayout.ReadHeadBranch(repositoryPath) ?? parsed.Branch ?? "HEAD";
        return GitResult<GitStatus>.Ok(new GitStatus(branch, parsed.Entries));
    }

    /// <summary>
    /// All three values must be present. An upstream without ahead and behind counts yields null,
    /// which RefuseUnlessSafeToRemoveAsync treats as no upstream.
    /// </summary>
    private static GitTrackingInfo? ToTracking(PorcelainStatus status) =>
        status.Upstream is not null && status.Ahead is { } ahead && status.Behind is { } behind
            ? new GitTrackingInfo(status.Upstream, ahead, behind)
            : null;

    /// <summary>
    /// Picks the timeout in RunAsync and sets the read-only flag passed to the runner.
    /// </summary>
    private enum CommandKind { Read, Write, Remote }
}
