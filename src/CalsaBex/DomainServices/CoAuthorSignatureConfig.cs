using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace CalsaBex.DomainServices;

/// <summary>
/// A Co-Authored-By signature: name, email and the source it was read from ("project", "global",
/// "custom" or "default").
/// </summary>
public sealed partial class CoAuthorSignatureConfig
{
    public const string DefaultSource = "default";

    /// <summary>
    /// The program's own signature, used when neither the repository nor the global git config
    /// names a co-author. The name is the program's root namespace.
    /// </summary>
    public static CoAuthorSignatureConfig Default { get; } = CreateDefault();

    public string Name { get; }

    public string Email { get; }

    public string Source { get; }

    /// <summary>
    /// The commit trailer line, e.g. "Co-Authored-By: Name &lt;mail@example.org&gt;".
    /// </summary>
    public string Trailer => $"Co-Authored-By: {Name} <{Email}>";

    private CoAuthorSignatureConfig(string name, string email, string source)
    {
        Name = name;
        Email = email;
        Source = source;
    }

    /// <summary>
    /// Builds a signature when both values are usable: a single-line name without angle brackets
    /// and a well-formed address. Both are trimmed.
    /// </summary>
    public static bool TryCreate(
        string? name,
        string? email,
        string source,
        [NotNullWhen(true)] out CoAuthorSignatureConfig? signature)
    {
        signature = null;
        var trimmedName = name?.Trim();
        var trimmedEmail = email?.Trim();
        if (string.IsNullOrEmpty(trimmedName) || string.IsNullOrEmpty(trimmedEmail))
        {
            return false;
        }

        if (trimmedName.IndexOfAny(['<', '>', '\r', '\n']) >= 0 || !IsWellFormedEmail(trimmedEmail))
        {
            return false;
        }

        signature = new CoAuthorSignatureConfig(trimmedName, trimmedEmail, source);
        return true;
    }

    /// <summary>
    /// Case and inner whitespace runs are ignored, so "Jane  Doe" and "jane doe" compare equal.
    /// </summary>
    public static string NormalizeNameForComparison(string? name)
        => WhitespaceRegex().Replace(name?.Trim() ?? string.Empty, " ").ToLowerInvariant();

    public static string NormalizeEmailForComparison(string? email)
        => (email?.Trim() ?? string.Empty).ToLowerInvariant();

    private static bool IsWellFormedEmail(string email)
    {
        if (email.IndexOfAny([' ', '\t', '<', '>', '\r', '\n']) >= 0)
        {
            return false;
        }

        return MailAddress.TryCreate(email, out var address)
            && string.Equals(address.Address, email, StringComparison.Ordinal)
            && address.Host.Length > 0;
    }

    private static CoAuthorSignatureConfig CreateDefault()
    {
        var name = typeof(CoAuthorSignatureConfig).Namespace!.Split('.')[0];
        return new CoAuthorSignatureConfig(name, $"noreply@{name.ToLowerInvariant()}.local", DefaultSource);
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();
}
