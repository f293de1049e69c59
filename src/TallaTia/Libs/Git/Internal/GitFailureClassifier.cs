/*
 * Maps git's error text from push and pull to a GitFailureCode by case-insensitive substring
 * search, and detects rebase conflict text. Each classifier tests its marker groups in a fixed
 * order and returns on the first match, so the more specific groups come before the broad ones.
 * Text that matches nothing falls through to CommandFailed, as does null or blank text.
 */
namespace TallaTia.Libs.Git.Internal;

internal static class GitFailureClassifier
{
    /// <summary>
    /// Shared by push and pull, and checked before the broad "permission denied" markers, so
    /// "permission denied (publickey)" is reported as AuthenticationFailed rather than
    /// RemoteRejected.
    /// </summary>
    private static readonly string[] AuthenticationMarkers =
    [
        "authentication failed",
        "could not read username",
        "could not read password",
        "terminal prompts disabled",
        "invalid username or password",
        "permission denied (publickey)"
    ];

    public static GitFailureCode ClassifyPush(string? details)
    {
        if (ContainsAny(details, "has no upstream branch", "no upstream configured", "set-upstream"))
        {
            return GitFailureCode.NoUpstream;
        }

        if (ContainsAny(details, AuthenticationMarkers))
        {
            return GitFailureCode.AuthenticationFailed;
        }

        if (ContainsAny(details, "non-fast-forward", "fetch first"))
        {
            return GitFailureCode.NonFastForward;
        }

        // The bare "rejected" marker also matches the text of non-fast-forward rejections, which
        // is why the non-fast-forward check must run before this one.
        if (ContainsAny(details, "remote rejected", "rejected", "failed to push some refs", "protected branch hook declined", "permission denied", "access denied", "unable to access"))
        {
            return GitFailureCode.RemoteRejected;
        }

        return GitFailureCode.CommandFailed;
    }

    public static GitFailureCode ClassifyPull(string? details)
    {
        if (ContainsAny(details, "no tracking information", "no upstream configured"))
        {
            return GitFailureCode.NoUpstream;
        }

        // The bare "fast-forward" marker matches any text that mentions fast-forwarding. Because
        // this check precedes the authentication markers, such text is reported as
        // FastForwardRequired even if it also contains an authentication marker.
        if (ContainsAny(details, "not possible to fast-forward", "--ff-only", "fast-forward"))
        {
            return GitFailureCode.FastForwardRequired;
        }

        if (ContainsAny(details, AuthenticationMarkers))
        {
            return GitFailureCode.AuthenticationFailed;
        }

        if (ContainsAny(details, "permission denied", "access denied", "unable to access"))
        {
            return GitFailureCode.RemoteRejected;
        }

        return GitFailureCode.CommandFailed;
    }

    public static bool LooksLikeRebaseConflict(string? details)
        => ContainsAny(details, "CONFLICT", "could not apply", "Resolve all conflicts manually", "fix conflicts and then run");

    private static bool ContainsAny(string? source, params string[] markers)
    {
        // Null or blank details never match any marker, which sends every classifier to its
        // default result.
        if (string.IsNullOrWhiteSpace(source))
        {
            return false;
        }

        return markers.Any(marker => source.Contains(marker, StringComparison.OrdinalIgnoreCase));
    }
}
