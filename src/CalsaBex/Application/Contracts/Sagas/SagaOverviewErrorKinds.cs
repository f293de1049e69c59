namespace CalsaBex.Application.Contracts.Sagas;

/// <summary>
/// Error kind strings reported per saga when progress.md cannot be used; a missing file and a
/// zero-byte file both give malformed.
/// </summary>
public static class SagaOverviewErrorKinds
{
    /// <summary>progress.md is missing or zero-byte.</summary>
    public const string Malformed = "malformed";

    /// <summary>progress.md declares a schema this reader does not know.</summary>
    public const string Unsupported = "unsupported";

    /// <summary>progress.md exceeded the per-file byte cap.</summary>
    public const string Oversized = "oversized";

    /// <summary>progress.md exists but the OS refused to read it.</summary>
    public const string Unreadable = "unreadable";
}
