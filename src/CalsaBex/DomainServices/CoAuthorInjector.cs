/*
 * Adds a Co-Authored-By trailer to commit messages according to a mode of default, custom or none.
 * Inject and InjectAsync both resolve the preference into a resolution with an optional signature,
 * then pass it to Apply. Apply leaves the message unchanged when no signature resolves or when the
 * same co-author is already listed. The synchronous path uses the built-in default signature. The
 * async path asks the git client for a signature from the repository.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TallaTia.Libs.Git;
using Volo.Abp.DependencyInjection;
using CalsaBex.ClaudeHelper.Utils;

namespace CalsaBex.DomainServices;

public partial class CoAuthorInjector(IGitClient? gitClient = null) : ISingletonDependency
{
    /// <summary>
    /// When no client is injected, this falls back to a GitClient with default options, so the
    /// singleton can also be built directly.
    /// </summary>
    private readonly IGitClient _git = gitClient ?? new GitClient(new GitClientOptions());

    public const string DefaultCoAuthorMode = "default";
    public const string CustomCoAuthorMode = "custom";
    public const string NoneCoAuthorMode = "none";

    public sealed record CoAuthorPreference(
        string Mode,
        string? Name = null,
        string? Email = null);

    public sealed record CoAuthorResolution(
        string Mode,
        CoAuthorSignatureConfig? Signature)
    {
        public bool ShouldInject => Signature is not null;
    }

    public (string Message, bool Injected) Inject(
        string originalMessage,
        CoAuthorPreference? preference = null)
    {
        var resolution = ResolvePreference(preference);
        return Apply(originalMessage, resolution);
    }

    public async Task<(string Message, bool Injected)> InjectAsync(
        string originalMessage,
        string repositoryPath,
        CoAuthorPreference? preference = null,
        CancellationToken cancellationToken = default)
    {
        // Unlike Inject, in default mode this reads the signature from the repository at
        // repositoryPath through the git client, instead of using the built-in default.
        var resolution = await ResolvePreferenceAsync(repositoryPath, preference, cancellationToken)
            .ConfigureAwait(false);
        return Apply(originalMessage, resolution);
    }

    public async Task<CoAuthorResolution> ResolvePreferenceAsync(
        string repositoryPath,
        CoAuthorPreference? preference = null,
        CancellationToken cancellationToken = default)
    {
        var mode = NormalizeMode(preference?.Mode);
        // Custom and none need no repository lookup, so they reuse the synchronous resolver, and
        // custom can throw ArgumentException from here as well.
        if (mode != DefaultCoAuthorMode)
        {
            return ResolvePreference(preference);
        }

        var signature = await CoAuthorSignatureResolver.ResolveAsync(_git, repositoryPath, cancellationToken)
            .ConfigureAwait(false);
        return new CoAuthorResolution(DefaultCoAuthorMode, signature);
    }

    /// <summary>
    /// With no preference or an unrecognised mode, this returns the built-in default signature. In
    /// custom mode it throws ArgumentException when the name and email don't form a valid
    /// signature.
    /// </summary>
    public static CoAuthorResolution ResolvePreference(CoAuthorPreference? preference = null)
    {
        var mode = NormalizeMode(preference?.Mode);

        return mode switch
        {
            CustomCoAuthorMode => new CoAuthorResolution(
                CustomCoAuthorMode,
                ResolveCustomSignature(preference)),
            NoneCoAuthorMode => new CoAuthorResolution(NoneCoAuthorMode, null),
            _ => new CoAuthorResolution(DefaultCoAuthorMode, CoAuthorSignatureConfig.Default)
        };
    }

    private static (string Message, bool Injected) Apply(
        string originalMessage,
        CoAuthorResolution resolution)
    {
        // With nothing to inject, a null or blank message becomes an empty string, and any other
        // message is returned as given.
        if (!resolution.ShouldInject)
        {
            return (string.IsNullOrWhiteSpace(originalMessage) ? string.Empty : originalMessage, false);
        }

        var signature = resolution.Signature!;

        if (string.IsNullOrWhiteSpace(originalMessage))
        {
            return (signature.Trailer, true);
        }

        // A trailer counts as a duplicate only when both its normalized name and email equal the
        // signature's, so a line for another co-author does not stop injection.
        if (ContainsCoAuthor(originalMessage, signature))
        {
            return (originalMessage, false);
        }

        // For "Fix bug\n" the trailing whitespace is trimmed and two newlines are added, giving
        // "Fix bug", a blank line, then the trailer in its own paragraph.
        var injectedMessage = EnsureTrailingNewlines(originalMessage) + signature.Trailer;
        return (injectedMessage, true);
    }

    private static bool ContainsCoAuthor(string message, CoAuthorSignatureConfig signature)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return false;
        }

        var normalizedName = CoAuthorSignatureConfig.NormalizeNameForComparison(signature.Name);
        var normalizedEmail = CoAuthorSignatureConfig.NormalizeEmailForComparison(signature.Email);

        foreach (Match match in CoAuthorRegex().Matches(message))
        {
            var existingName = CoAuthorSignatureConfig.NormalizeNameForComparison(match.Groups["name"].Value);
            var existingEmail = CoAuthorSignatureConfig.NormalizeEmailForComparison(match.Groups["email"].Value);

            if (existingName == normalizedName && existingEmail == normalizedEmail)
            {
                return true;
            }
        }

        return false;
    }

    private static string EnsureTrailingNewlines(string message)
    {
        return message.TrimEnd() + "\n\n";
    }

    public static string NormalizeMode(string? mode)
    {
        // Trims and lowercases the value, so " Custom " maps to custom, while null, empty or any
        // unknown value falls back to default.
        var normalized = mode?.Trim().ToLowerInvariant();
        return normalized switch
        {
            CustomCoAuthorMode => CustomCoAuthorMode,
            NoneCoAuthorMode => NoneCoAuthorMode,
            _ => DefaultCoAuthorMode
        };
    }

    private static CoAuthorSignatureConfig ResolveCustomSignature(CoAuthorPreference? preference)
    {
        if (preference == null)
        {
            throw new ArgumentException("Custom Co-Authored-By configuration is missing.");
        }

        if (!CoAuthorSignatureConfig.TryCreate(
                preference.Name,
                preference.Email,
                CustomCoAuthorMode,
                out var customSignature))
        {
            throw new ArgumentException("Custom Co-Authored-By configuration is invalid.");
        }

        return customSignature!;
    }

    /// <summary>
    /// Matches whole lines such as "Co-authored-by: Name &lt;email&gt;" in any letter case, on any
    /// line of the message. The name stops before the first '&lt;' and neither part may span lines.
    /// A match that runs longer than one second throws RegexMatchTimeoutException.
    /// </summary>
    [GeneratedRegex(
        @"^\s*co-authored-by:\s*(?<name>[^<\r\n]+?)\s*<\s*(?<email>[^>\r\n]+)\s*>\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Multiline,
        matchTimeoutMilliseconds: 1000)]
    private static partial Regex CoAuthorRegex();
}
