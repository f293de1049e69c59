/*
 * Whether a Magpie executor is connected, not connected, or unknown.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class MagpieExecutorStatuses
{
    public const string Connected = "connected";
    public const string NotConnected = "not-connected";
    public const string Unknown = "unknown";
}
