namespace CalsaBex.DomainServices;

/// <summary>
/// Shared OpenSpec change naming and link-aware classification rules.
/// </summary>
public static class OpenSpecChangeClassifier
{
    public const int MaxProposalNameLength = 100;
    public const string ArchiveFolderName = "archive";

    /// <summary>
    /// Returns whether the name is a bare OpenSpec change directory name (not a path, hidden entry or the archive folder).
    /// </summary>
    public static bool IsValidChangeDirectoryName(string name)
    {
        // Each rule rejects a name that could escape or alias a directory, or that would pick up
        // the archive folder in any letter case.
        if (string.IsNullOrWhiteSpace(name)
            || name is "." or ".."
            || name.StartsWith('.')
            || name.IndexOfAny(['/', '\\', '\0']) >= 0
            || name.Equals(ArchiveFolderName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Distinct, case-insensitive set of non-empty proposal names for link detection.
    /// </summary>
    public static IReadOnlySet<string> CreateLinkedNameSet(IEnumerable<string> proposalNames)
    {
        // Null and empty names are dropped so they can never match a folder.
        return new HashSet<string>(
            proposalNames.Where(name => !string.IsNullOrEmpty(name)),
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Classifies a filesystem change folder by name and existing proposal links.
    /// Linked always takes precedence over importable.
    /// </summary>
    public static OpenSpecChangeImportability Classify(
        string changeName,
        IReadOnlySet<string> linkedNames)
    {
        // Names longer than 100 characters, such as a 101-character folder, are rejected before
        // link lookup, so they are never reported as linked.
        if (!IsValidChangeDirectoryName(changeName) || changeName.Length > MaxProposalNameLength)
        {
            return OpenSpecChangeImportability.NotImportable;
        }

        // Lookup uses the set's own comparer; a set from CreateLinkedNameSet makes "Foo" match a
        // linked "foo".
        if (!linkedNames.Contains(changeName))
        {
            return OpenSpecChangeImportability.Importable;
        }

        return OpenSpecChangeImportability.Linked;
    }
}
