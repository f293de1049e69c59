/*
 * Hyphenated lowercase strings for a Magpie catalog's state, covering not yet refreshed, disabled
 * upstream or not configured, ok, empty, and failure kinds such as unauthorized, unreachable,
 * unrecognized, invalid response or not supported.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class MagpieCatalogStates
{
    public const string NotRefreshed = "not-refreshed";
    public const string DisabledUpstream = "disabled-upstream";
    public const string NotConfigured = "not-configured";
    public const string Ok = "ok";
    public const string Empty = "empty";
    public const string Unauthorized = "unauthorized";
    public const string Unreachable = "unreachable";
    public const string NotRecognized = "not-recognized";
    public const string InvalidResponse = "invalid-response";
    public const string NotSupported = "not-supported";
}
