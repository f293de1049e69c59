namespace CalsaBex.Application.Contracts;

/// <summary>
/// Stable platform-owned status codes for scope suggestions. The client owns localization.
/// </summary>
public static class ScopeSuggestionErrorCodes
{
    /// <summary>
    /// Request faults are kept apart from provider faults so clients can tell refusal from outage.
    /// </summary>
    public const string RequestInvalid = "scope.request_invalid";
    public const string InvalidResponse = "scope.invalid_response";
    public const string ProviderUnavailable = "scope.provider_unavailable";
}
