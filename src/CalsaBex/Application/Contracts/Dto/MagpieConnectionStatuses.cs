/*
 * Magpie connection outcomes; every value except reachable uses the same string as the matching
 * catalog state constant.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class MagpieConnectionStatuses
{
    public const string Reachable = "reachable";
    public const string Unreachable = "unreachable";
    public const string Unauthorized = "unauthorized";
    public const string NotConfigured = "not-configured";
}
